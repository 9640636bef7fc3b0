/*
 * Base controller that carries the session and SSL filter attributes for the controllers deriving
 * from it.
 */
using Syncfusion.TenantManagement.ActionFilters;
using System.Web.Mvc;

namespace Syncfusion.TenantManagement.Controllers
{
    [SessionFilter]
    [SslActionFilter]
    public class BaseController : Controller
    {
    }
}
