/*
 * Routes MVC requests through a context built from HttpContext.Current whose request reports
 * CurrentExecutionFilePathExtension from the underlying HttpRequest. GetHttpHandler keeps the
 * route data it is given but swaps in that context, so it needs HttpContext.Current to be set on
 * the calling thread.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace Syncfusion.TenantManagement
{
    /// <summary>
    /// MVC route handler whose request answers CurrentExecutionFilePathExtension, which Mono's
    /// HttpRequestWrapper leaves unimplemented.
    /// </summary>
    public class HostRouteHandler : MvcRouteHandler
    {
        protected override IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            // The handler is built from the wrapped current context, not from
            // requestContext.HttpContext; only RouteData is carried over.
            return base.GetHttpHandler(new RequestContext(new ContextWrapper(HttpContext.Current), requestContext.RouteData));
        }

        private class ContextWrapper : HttpContextWrapper
        {
            private readonly HttpRequestBase _request;

            public ContextWrapper(HttpContext context) : base(context)
            {
                // One RequestWrapper is created per context and returned on every Request read, so
                // all callers see the same request object.
                _request = new RequestWrapper(context.Request);
            }

            public override HttpRequestBase Request
            {
                get { return _request; }
            }
        }

        private class RequestWrapper : HttpRequestWrapper
        {
            private readonly HttpRequest _request;

            public RequestWrapper(HttpRequest request) : base(request)
            {
                _request = request;
            }

            public override string CurrentExecutionFilePathExtension
            {
                // Reads the value straight from the wrapped HttpRequest instead of relying on the
                // base wrapper's implementation.
                get { return _request.CurrentExecutionFilePathExtension; }
            }
        }
    }
}
