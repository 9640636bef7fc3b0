/*
 * Registers every script and style bundle the site serves, using ASP.NET Web Optimization, and is
 * meant to be called once with the application's bundle collection. RegisterBundles first decides
 * whether bundles are served combined and minified, using the IsDebug setting or whether a
 * debugger is attached. It then decides whether CDN addresses are used, and builds local lists of
 * shared widget script and style paths. Each bundle is made by merging these lists with
 * page-specific files through LINQ Union, which drops repeated paths and keeps first-seen order.
 * Most bundles get a CDN address formed by appending a fixed path to the CdnLink setting. Many
 * share one CustomBundleOrderer so their files are emitted in the order listed rather than the
 * framework's default order.
 */
using System.Collections.Generic;


using System.Diagnostics;

using System.Linq;

using System.Web.Configuration;

using System.Web.Optimization;



namespace Syncfusion.TenantManagement

{
    /// <summary>

    /// Class to maintain script and styles bundle references

    /// </summary>

    public class BundleConfig

    {

        /// <summary>

        /// Initializes a new instance of the <see cref="BundleConfig" /> class.

        /// </summary>

        private BundleConfig()

        {

        }



        /// <summary>

        /// Method to register all scripts and styles for CSS and JS bundling

        /// </summary>

        /// <param name="bundles">Bundle Collection</param>

        public static void RegisterBundles(BundleCollection bundles)

        {

            // One orderer instance is assigned to every bundle below that sets Orderer. It keeps
            // no state of its own, so the single instance serves them all. Bundles that never set
            // Orderer fall back to the framework's default ordering instead of the listed order.
            CustomBundleOrderer bundleOrderer = new CustomBundleOrderer();

            // An explicit IsDebug setting takes priority over the debugger check. A missing, empty
            // or whitespace-only value falls through to the else branch.
            if (!string.IsNullOrWhiteSpace(WebConfigurationManager.AppSettings["IsDebug"]))

            {

                // IsDebug true turns optimizations off, so each file is served separately and
                // unminified. False turns combining and minifying on. bool.Parse accepts only true
                // or false in any letter case, with surrounding spaces ignored. A value such as 1
                // or yes throws FormatException here, before any bundle has been added.
                BundleTable.EnableOptimizations = !bool.Parse(WebConfigurationManager.AppSettings["IsDebug"]);

            }

            else

            {

                // With no setting, optimizations are on in normal runs and off while a debugger is
                // attached, so a debugging session sees the individual source files.
                BundleTable.EnableOptimizations = !Debugger.IsAttached;

            }



            // Read once and prefixed to the CDN path of each bundle that has one. If the key is
            // absent the value is null, and C# string concatenation treats null as empty, so the
            // layout style CDN path would become just /css/layout.min.css. The framework only
            // renders the CDN address when UseCdn and EnableOptimizations are both true.
            string cdnLink = WebConfigurationManager.AppSettings["CdnLink"];

            // CDN use is only configured when the app is not self-hosted. In the self-hosted case
            // UseCdn is not touched here and keeps whatever value the collection already holds.
            if (!Syncfusion.Server.Base.CloudAppConfig.IsSelfHosted)

            {

                // A blank or missing IsCDN likewise leaves UseCdn at its existing value rather
                // than forcing it off.
                if (!string.IsNullOrWhiteSpace(WebConfigurationManager.AppSettings["IsCDN"]))

                {

                    // Same parsing rule as IsDebug: anything other than true or false throws
                    // FormatException and stops the rest of registration.
                    bundles.UseCdn = bool.Parse(WebConfigurationManager.AppSettings["IsCDN"]);

                }

            }



            // The lists from here down are reusable path groups that bundles merge with LINQ
            // Union. Union yields each distinct string once, in first-seen order, comparing with
            // case-sensitive ordinal equality. Two spellings of one file that differ only in
            // letter case therefore stay as two entries. This group holds a single dialog script,
            // and only the ej2-dialog bundle near the end consumes it.
            List<string> ej2ScriptsDialog = new List<string>

                            {

                                "~/scripts/EssentialJS2/ej2.dialog.min.js"

                            };

            // Autocomplete group. The shared core script is listed first, then data and scroller,
            // then the widget. When groups are unioned, the first group to mention ej.core.min.js
            // fixes its position in the bundle.
            List<string> scriptsAutocomplete = new List<string>

                {

                    "~/scripts/essentialjs/common/ej.core.min.js",

                    "~/scripts/essentialjs/common/ej.data.min.js",

                    "~/scripts/essentialjs/common/ej.scroller.min.js",

                    "~/scripts/essentialjs/ej.autocomplete.min.js"

                };

            // Checkbox group: the core script followed by the checkbox widget. The
            // user-database-import bundle starts with this group, which puts core and checkbox
            // ahead of the jQuery plugins from essentialJSScripts in that bundle.
            List<string> scriptsCheckbox = new List<string>

                {

                    "~/scripts/essentialjs/common/ej.core.min.js",

                    "~/scripts/essentialjs/ej.checkbox.min.js"

                };

            // Date and time picker group, used by the sites bundle. There, essentialJSScripts is
            // merged first and already contains every entry here except ej.timepicker.min.js, so
            // Union adds only that one file.
            List<string> timePickerScripts = new List<string>

                {

                    "~/scripts/essentialjs/common/ej.core.min.js",

                    "~/scripts/essentialjs/common/ej.globalize.min.js",

                    "~/scripts/essentialjs/common/ej.scroller.min.js",

                    "~/scripts/essentialjs/ej.datetimepicker.min.js",

                    "~/scripts/essentialjs/ej.datepicker.min.js",

                    "~/scripts/essentialjs/ej.timepicker.min.js"

                };

            // Time picker group: core, globalize and scroller modules followed by the time picker
            // widget.
            List<string> scriptsTimePicker = new List<string>

                {

                    "~/scripts/essentialjs/common/ej.core.min.js",

                    "~/scripts/essentialjs/common/ej.globalize.min.js",

                    "~/scripts/essentialjs/common/ej.scroller.min.js",

                    "~/scripts/essentialjs/ej.timepicker.min.js"

                };

            // Date range group: the shared core modules, then the date picker, time picker and
            // date range picker widgets in that order.
            List<string> scriptsDateTimePicker = new List<string>

                {

                    "~/scripts/essentialjs/common/ej.core.min.js",

                    "~/scripts/essentialjs/common/ej.globalize.min.js",

                    "~/scripts/essentialjs/common/ej.scroller.min.js",

                    "~/scripts/essentialjs/ej.datepicker.min.js",

                    "~/scripts/essentialjs/ej.timepicker.min.js",

                    "~/scripts/essentialjs/ej.daterangepicker.min.js"

                };



            // Dialog group. It lists the globalize module twice. Every bundle that uses this list
            // takes it through Union, so the second copy is dropped and six distinct files remain:
            // core, draggable, globalize, scroller, dialog and button. The trailing comma in the
            // initializer is legal C#.
            List<string> scriptsDialog = new List<string>

            {

                "~/scripts/essentialjs/common/ej.core.min.js",

                "~/scripts/essentialjs/common/ej.draggable.min.js",

                "~/scripts/essentialjs/common/ej.globalize.min.js",

                "~/scripts/essentialjs/common/ej.scroller.min.js",

                "~/scripts/essentialjs/common/ej.globalize.min.js",

                "~/scripts/essentialjs/ej.dialog.min.js",

                "~/scripts/essentialjs/ej.button.min.js",

            };



            // Broad widget group of 22 paths. It holds jQuery plugins and the template engine
            // first, then the shared core modules, then the widgets. jQuery itself is not in this
            // list, and bundles that want it in the same file add it themselves, as
            // system-configuration does. The jsrender path here uses a jQuery folder spelling,
            // which matters to Union when another list spells it differently.
            List<string> essentialJSScripts = new List<string>

            {

                "~/Scripts/jQuery/jquery.easing-1.3.min.js",

                "~/Scripts/jQuery/jquery.globalize.min.js",

                "~/Scripts/jQuery/jsrender.min.js",

                "~/scripts/essentialjs/common/ej.core.min.js",

                "~/scripts/essentialjs/common/ej.data.min.js",

                "~/scripts/essentialjs/common/ej.draggable.min.js",

                "~/scripts/essentialjs/common/ej.globalize.min.js",

                "~/scripts/essentialjs/common/ej.scroller.min.js",

                "~/scripts/essentialjs/ej.grid.min.js",

                "~/scripts/essentialjs/ej.pager.min.js",

                "~/scripts/essentialjs/ej.waitingpopup.min.js",

                "~/scripts/essentialjs/ej.radiobutton.min.js",

                "~/scripts/essentialjs/ej.dropdownlist.min.js",

                "~/scripts/essentialjs/ej.dialog.min.js",

                "~/scripts/essentialjs/ej.button.min.js",

                "~/scripts/essentialjs/ej.autocomplete.min.js",

                "~/scripts/essentialjs/ej.checkbox.min.js",

                "~/scripts/essentialjs/ej.datepicker.min.js",

                "~/scripts/essentialjs/ej.datetimepicker.min.js",

                "~/scripts/essentialjs/ej.editor.min.js",

                "~/scripts/essentialjs/ej.toolbar.min.js",

                "~/scripts/essentialjs/ej.menu.min.js"

            };



            // Holds one file with no core script. Its only consumer, user-permissions, merges it
            // after essentialJSScripts, and that list supplies the core modules.
            List<string> scriptsExcelFilter = new List<string>

                {

                    "~/scripts/essentialjs/ej.excelfilter.min.js",

                };



            // Editor group: the core and globalize modules, then the editor widget.
            List<string> timePickerEditWithTextareaScripts = new List<string>

                {

                    "~/scripts/essentialjs/common/ej.core.min.js",

                    "~/scripts/essentialjs/common/ej.globalize.min.js",

                    "~/scripts/essentialjs/ej.editor.min.js",

                };

            // Radio button group, merged into site-settings after the dialog group, so of its two
            // entries only the widget file is new there.
            List<string> scriptsRadioButton = new List<string>()

                {

                    "~/scripts/essentialjs/common/ej.core.min.js",

                    "~/scripts/essentialjs/ej.radiobutton.min.js",

                };



            // Tooltip group. Both bundles that use it merge it after scriptsUpload, which already
            // contains both of its paths, so it adds nothing new in either place.
            List<string> scriptsTooltip = new List<string>()

                {

                    "~/scripts/essentialjs/common/ej.core.min.js",

                    "~/scripts/essentialjs/ej.tooltip.min.js",

                };



            // Tree view group. It repeats several paths from essentialJSScripts, and in both
            // bundles that use it that list comes first, so only ej.treeview.min.js is new when it
            // is merged.
            List<string> scriptsTreeView = new List<string>()

                {

                   "~/Scripts/jQuery/jquery.easing-1.3.min.js",

                   "~/scripts/essentialjs/common/ej.core.min.js",

                   "~/scripts/essentialjs/common/ej.data.min.js",

                   "~/scripts/essentialjs/common/ej.draggable.min.js",

                   "~/scripts/essentialjs/ej.treeview.min.js",

                   "~/scripts/essentialjs/ej.checkbox.min.js",

                    "~/scripts/essentialjs/ej.waitingpopup.min.js",

                };



            // Upload group. Merged after scriptsDialog, it contributes only the tooltip and
            // uploadbox files, because core, draggable, scroller and dialog are already present.
            List<string> scriptsUpload = new List<string>()

                {

                    "~/scripts/essentialjs/common/ej.core.min.js",

                    "~/scripts/essentialjs/common/ej.draggable.min.js",

                    "~/scripts/essentialjs/common/ej.scroller.min.js",

                    "~/scripts/essentialjs/ej.tooltip.min.js",

                    "~/scripts/essentialjs/ej.dialog.min.js",

                    "~/scripts/essentialjs/ej.uploadbox.min.js"

                };

            // Waiting popup group: core plus the popup widget. Many bundles append it, and where
            // essentialJSScripts has come first both paths are already present, so it adds nothing
            // there.
            List<string> scriptsWaitingPopup = new List<string>()

                {

                    "~/scripts/essentialjs/common/ej.core.min.js",

                    "~/scripts/essentialjs/ej.waitingpopup.min.js",

                };



            // Base style group for the LESS bundles: Bootstrap, two font files, the widget theme
            // and core CSS, then a mixins file. Plain .css and .less paths sit together in one
            // list. The layout-registration, both tenant-register, system-configuration and
            // AddTenantIframe style bundles start from it and append their page files after it.
            List<string> essentialJSStyles = new List<string>

                {

                    "~/Content/Styles/Bootstrap/bootstrap.min.css",

                    "~/Content/Styles/Fonts/font-RobotoRegular.css",

                    "~/Content/Styles/Fonts/font-Server.less",

                    "~/Content/Styles/EssentialJS/ej.theme.min.css",

                    "~/Content/Styles/EssentialJS/ej.widgets.core.min.css",

                    "~/Content/Styles/Less/NewThemes/Mixins.less"

                };



            // Replaces the template Scripts.Render uses for each script tag, where {0} becomes the
            // bundle or file URL. It is a static setting, so it applies to every script tag
            // rendered through Scripts for the whole application, not just the bundles below.
            Scripts.DefaultTagFormat = "<script type='text/javascript' src='{0}'></script>";



            #region "Layout"



            // Site-wide layout styles. The widget theme and core CSS come before Bootstrap here,
            // and the shared orderer keeps that listed order in the combined file. The CDN path is
            // used only under the UseCdn and optimization conditions set above.
            bundles.Add(

                new LessBundle("~/styles/layout", cdnLink + "/css/layout.min.css") { Orderer = bundleOrderer }.Include(

                    "~/Content/Styles/EssentialJS/ej.theme.min.css",

                    "~/Content/Styles/EssentialJS/ej.widgets.core.min.css",

                    "~/Content/Styles/EssentialJS2/fusion-theme-compatability/ej.theme.css",

                    "~/Content/Styles/Bootstrap/bootstrap.min.css",

                    "~/Content/Styles/Fonts/font-RobotoRegular.css",

                    "~/Content/Styles/Fonts/font-server.less",

                    "~/Content/Styles/LESS/NewMaster.less",

                    "~/Content/Styles/LESS/Dialogs.less",

                    "~/Content/Styles/scss/pages/footer-onpremise.min.css"));



            // Worked trace: the six listed files come first. Union with scriptsWaitingPopup adds
            // ej.core and ej.waitingpopup, giving eight. scriptsDialog then adds draggable,
            // globalize, scroller, dialog and button, while its core entry and second globalize
            // entry are dropped. The bundle holds 13 files in that order.
            bundles.Add(

                 new ScriptBundle("~/scripts/layout", cdnLink + "/scripts/layout.min.js") { Orderer = bundleOrderer }.Include(

                     new List<string>()

                        {

                            "~/Scripts/jQuery/jquery-1.10.2.min.js",

                            "~/Scripts/Bootstrap/bootstrap.min.js",

                            "~/Scripts/AngularJS/angular.min.js",

                            "~/Scripts/AngularJS/angular-sanitize.min.js",

                            "~/Scripts/Core/Server.Core.js",

                            "~/Scripts/angularjs/serverApp.js"

                        }

                        .Union(scriptsWaitingPopup)

                        .Union(scriptsDialog)

                        .ToArray()));



            // The six base style entries plus two page files that appear nowhere in the base list
            // give eight files. Being last, these two page stylesheets can override rules from the
            // base styles.
            bundles.Add(

                new LessBundle("~/bundles/styles/layout-registration", cdnLink + "/css/layout-registration.min.css") { Orderer = bundleOrderer }.Include(

                    essentialJSStyles

                    .Union(new List<string>()

                        {

                            "~/Content/Styles/LESS/LoaderIcon.less",

                            "~/Content/Styles/LESS/LayoutRegistration.less"

                        }).ToArray()));



            // jQuery, Bootstrap, the SignalR client and the loader script, followed by the core
            // and waiting-popup widget files: six files in the listed order.
            bundles.Add(

                 new ScriptBundle("~/bundles/scripts/layout-registration", cdnLink + "/scripts/layout-registration.min.js") { Orderer = bundleOrderer }.Include(

                     new List<string>()

                        {

                            "~/Scripts/jQuery/jquery-1.10.2.min.js",

                            "~/Scripts/Bootstrap/bootstrap.min.js",

                            "~/Scripts/jQuery/jquery.signalR-2.1.2.min.js",

                            "~/Scripts/Core/CreateLoader.js"

                        }

                        .Union(scriptsWaitingPopup)

                        .ToArray()));



            #endregion



            #region "Accounts"



            // No Orderer is set, so the framework's default orderer applies. With only one file,
            // the order makes no difference.
            bundles.Add(

                new LessBundle("~/bundles/Styles/account-page", cdnLink + "/css/account-page.min.css").Include(

                    "~/Content/Styles/LESS/Accounts/login.less"));



            // Base styles followed by four page files, ten in all. This bundle and the next differ
            // only in the register page stylesheet, so the other entries match one to one.
            bundles.Add(

                new LessBundle("~/bundles/styles/tenant-register", cdnLink + "/css/tenant-register.min.css") { Orderer = bundleOrderer }.Include(

                    essentialJSStyles

                    .Union(new List<string>()

                        {

                            "~/Content/Styles/Bootstrap/bootstrap-select.css",

                            "~/Content/Styles/Less/LoaderIcon.less",

                            "~/Content/Styles/Less/RegisterTenant.less",

                            "~/Content/Styles/Less/AccountActivation.less"

                        }).ToArray()));



            // Same shape as the tenant-register style bundle above, but with a different register
            // page stylesheet in the third page position.
            bundles.Add(

                new LessBundle("~/bundles/styles/tenant-register-boldbi", cdnLink + "/css/tenant-register-boldbi.min.css") { Orderer = bundleOrderer }.Include(

                    essentialJSStyles

                    .Union(new List<string>()

                        {

                            "~/Content/Styles/Bootstrap/bootstrap-select.css",

                            "~/Content/Styles/Less/LoaderIcon.less",

                            "~/Content/Styles/Less/RegisterTenant_BoldBI.less",

                            "~/Content/Styles/Less/AccountActivation.less"

                        }).ToArray()));



            // Nine listed files run from jQuery, validation, Bootstrap and its select plugin, and
            // Angular, through the password and register scripts to the loader. The core and
            // waiting-popup files are then added after the page scripts, giving 11 files.
            bundles.Add(

                 new ScriptBundle("~/bundles/scripts/tenant-register", cdnLink + "/scripts/tenant-register.min.js") { Orderer = bundleOrderer }.Include(

                     new List<string>()

                        {

                            "~/Scripts/jQuery/jquery-1.10.2.min.js",

                            "~/Scripts/jQuery/jquery.validate.min.js",

                            "~/Scripts/Bootstrap/bootstrap.min.js",

                            "~/Scripts/Bootstrap/bootstrap-select.min.js",

                            "~/Scripts/AngularJS/angular.min.js",

                            "~/Scripts/AngularJS/serverApp.js",

                            "~/Scripts/Password/PasswordPolicy.js",

                            "~/Scripts/Register/RegisterTenant.js",

                            "~/Scripts/Core/CreateLoader.js"

                        }

                        .Union(scriptsWaitingPopup)

                        .ToArray()));



            // Single stylesheet for the deployment progress page, with the shared orderer and a
            // CDN path.
            bundles.Add(

                new LessBundle("~/bundles/styles/deployment-process", cdnLink + "/css/deployment-process.min.css") { Orderer = bundleOrderer }.Include(

                    "~/Content/Styles/Less/DeploymentProgress.less"));



            // Two progress scripts. ToArray only turns the literal list into the string array that
            // Include takes. The shared orderer keeps the listed order, so circle-progress.min.js
            // precedes deployment-progress.js.
            bundles.Add(

                 new ScriptBundle("~/bundles/scripts/deployment-process", cdnLink + "/scripts/deployment-process.min.js") { Orderer = bundleOrderer }.Include(

                     new List<string>()

                        {

                            "~/Scripts/Payment/circle-progress.min.js",

                            "~/Scripts/Payment/deployment-progress.js"

                        }.ToArray()));



            // Ten account page styles passed directly to Include. The widget theme and core CSS
            // are listed last here, after the page's own LESS files, and that order is kept.
            bundles.Add(

                new LessBundle("~/styles/accounts", cdnLink + "/css/accounts.min.css") { Orderer = bundleOrderer }.Include(

                    "~/Content/Styles/Bootstrap/bootstrap.min.css",

                    "~/Content/Styles/Bootstrap/bootstrap-select.css",

                    "~/Content/Styles/Fonts/font-RobotoRegular.css",

                    "~/Content/Styles/LESS/Accounts/Accounts.less",

                    "~/Content/Styles/LESS/Accounts/Footer.less",

                    "~/Content/Styles/Fonts/font-Server.less",

                    "~/Content/Styles/LESS/PasswordPolicyRules.less",

                    "~/Content/Styles/LESS/PasswordPolicy.less",

                    "~/Content/Styles/EssentialJS/ej.theme.min.css",

                    "~/Content/Styles/EssentialJS/ej.widgets.core.min.css"));



            // Ten listed files plus the core and waiting-popup files make 12. The two Angular
            // paths use a lowercase scripts folder. Union would keep them apart from any
            // capitalized spelling of the same file, but none appears in this bundle.
            bundles.Add(

                 new ScriptBundle("~/bundles/scripts/accounts", cdnLink + "/scripts/accounts.min.js") { Orderer = bundleOrderer }.Include(

                     new List<string>()

                        {

                            "~/Scripts/jQuery/jquery-1.10.2.min.js",

                            "~/Scripts/jQuery/jquery.validate.min.js",

                            "~/Scripts/jQuery/jquery.easing-1.3.min.js",

                            "~/Scripts/Bootstrap/bootstrap.min.js",

                            "~/Scripts/Bootstrap/bootstrap-select.min.js",

                            "~/scripts/AngularJS/angular.min.js",

                            "~/scripts/AngularJS/loginApp.js",

                            "~/Scripts/Accounts/Accounts.js",

                            "~/Scripts/Password/ShowHidePassword.js",

                            "~/Scripts/Password/PasswordPolicy.js"

                        }

                        .Union(scriptsWaitingPopup)

                        .ToArray()));



            #endregion



            #region "Administration"



            // Five settings page styles. The bundle has no Bootstrap or base theme file, so it
            // contributes only page-level styling.
            bundles.Add(

                new LessBundle("~/styles/admin/site-settings", cdnLink + "/css/site-settings.min.css") { Orderer = bundleOrderer }.Include(

                    "~/Content/Styles/Bootstrap/bootstrap-select.css",

                    "~/Content/Styles/LESS/Components/Switch.less",

                    "~/Content/Styles/Less/Components/PageWrapper.less",

                    "~/Content/Styles/LESS/Admin/SystemSettings.less",

                    "~/Content/Styles/Less/Components/RadioButton.less"));



            // Worked trace: dialog gives 6 distinct files; radio adds 1 (7); upload adds tooltip
            // and uploadbox (9); waiting popup adds 1 (10); checkbox adds 1 (11).
            // essentialJSScripts then adds 13 new paths (24), starting with the jQuery plugins, so
            // in this bundle those plugins follow the widget files already listed. Tree view adds
            // 1 (25). The second essentialJSScripts merge adds none, and the final list adds 6,
            // for 31 files.
            bundles.Add(

                 new ScriptBundle("~/scripts/admin/site-settings", cdnLink + "/scripts/site-settings.min.js") { Orderer = bundleOrderer }.Include(

                     scriptsDialog

                        .Union(scriptsRadioButton)

                        .Union(scriptsUpload)

                        .Union(scriptsWaitingPopup)

                        .Union(scriptsCheckbox)

                        .Union(essentialJSScripts)

                        .Union(scriptsTreeView)

                        .Union(essentialJSScripts)

                        .Union(

                        new List<string>()

                        {

                            "~/Scripts/jQuery/jquery.validate.min.js",

                            "~/Scripts/Bootstrap/bootstrap-select.min.js",

                            "~/Scripts/Core/Server.Core.js",

                            "~/Scripts/Administration/SystemSettings.js",

                            "~/Scripts/Password/ShowHidePassword.js",

                            "~/Scripts/User/UserImportDatabase.js"

                        }).ToArray()));



            // One script with no CDN path and no Orderer, so it is served only from its local
            // bundle path with default ordering. Views must request this exact virtual path
            // spelling to get it.
            bundles.Add(

                 new ScriptBundle("~/scripts/admin/licenese-settings").Include(

                     "~/Scripts/Administration/LicenseSettings.js"));



            // Four settings styles, with the page's own stylesheet listed last.
            bundles.Add(

                new LessBundle("~/styles/user-settings", cdnLink + "/css/user-settings.min.css") { Orderer = bundleOrderer }.Include(

                    "~/Content/Styles/Bootstrap/bootstrap-select.css",

                    "~/Content/Styles/Less/Components/RadioButton.less",

                    "~/Content/Styles/Less/Components/PageWrapper.less",

                    "~/Content/Styles/Less/Admin/UserSettings.less"));



            // The core and waiting-popup files, then the page script: three files with the page
            // script last.
            bundles.Add(

                 new ScriptBundle("~/scripts/user-settings", cdnLink + "/scripts/user-settings.min.js") { Orderer = bundleOrderer }.Include(

                     scriptsWaitingPopup

                        .Union(

                        new List<string>()

                        {

                            "~/Scripts/Administration/UserSettings.js"

                        }).ToArray()));



            // Three styles for the settings page: the select plugin CSS, the page wrapper, and the
            // page's own stylesheet.
            bundles.Add(

                new LessBundle("~/styles/saml-settings-page", cdnLink + "/css/saml-settings-page.min.css") { Orderer = bundleOrderer }.Include(

                    "~/Content/Styles/Bootstrap/bootstrap-select.css",

                    "~/Content/Styles/Less/Components/PageWrapper.less",

                    "~/Content/Styles/LESS/Admin/SAMLSettings.less"));



            // The dialog group gives six distinct files, and validation and the select plugin
            // follow for eight. There is no page script here, so page behaviour must come from
            // scripts loaded some other way.
            bundles.Add(

                 new ScriptBundle("~/scripts/saml-settings-page", cdnLink + "/scripts/saml-settings-page.min.js") { Orderer = bundleOrderer }.Include(

                     scriptsDialog

                        .Union(

                        new List<string>()

                        {

                            "~/Scripts/jQuery/jquery.validate.min.js",

                            "~/Scripts/Bootstrap/bootstrap-select.min.js"

                        }).ToArray()));



            // Four styles, the same shape as site-settings without the radio button stylesheet.
            bundles.Add(

                new LessBundle("~/styles/auth-settings-page", cdnLink + "/css/auth-settings-page.min.css") { Orderer = bundleOrderer }.Include(

                    "~/Content/Styles/Bootstrap/bootstrap-select.css",

                    "~/Content/Styles/LESS/Components/Switch.less",

                    "~/Content/Styles/Less/Components/PageWrapper.less",

                    "~/Content/Styles/LESS/Admin/AuthSettings.less"));



            // Dialog (6) plus the tooltip and uploadbox files from the upload group (8), plus
            // three page files, for 11. The page script AuthSettings.js comes last, after every
            // widget file.
            bundles.Add(

                 new ScriptBundle("~/scripts/auth-settings-page", cdnLink + "/scripts/auth-settings-page.min.js") { Orderer = bundleOrderer }.Include(

                     scriptsDialog

                        .Union(scriptsUpload)

                        .Union(

                        new List<string>()

                        {

                            "~/Scripts/jQuery/jquery.validate.min.js",

                            "~/Scripts/Bootstrap/bootstrap-select.min.js",

                            "~/Scripts/Administration/AuthSettings.js"

                        }).ToArray()));



            #endregion



            #region "Sites"



            // No CDN path and no Orderer: this style bundle is served from the local path with the
            // framework's default file ordering.
            bundles.Add(

                new LessBundle("~/bundles/styles/sites").Include(

                    "~/Content/Styles/Bootstrap/bootstrap-select.css",

                    "~/Content/Styles/Less/Components/Switch.less",

                    "~/Content/Styles/LESS/Components/PageWrapper.less",

                    "~/Content/Styles/LESS/Grid.less",

                    "~/Content/Styles/LESS/ViewSite.less"));



            // The 22 widget paths, plus ej.timepicker.min.js as the only new entry from
            // timePickerScripts, plus ViewSite.js: 24 files. With no Orderer, the framework's
            // default ordering decides the emitted order rather than this list.
            bundles.Add(

                 new ScriptBundle("~/bundles/scripts/sites").Include(

                     essentialJSScripts

                        .Union(timePickerScripts)

                        .Union(

                        new List<string>()

                        {

                            "~/Scripts/Tenants/ViewSite.js"

                        }).ToArray()));



            // Same files as the sites style bundle except the switch stylesheet, again with no CDN
            // path and default ordering.
            bundles.Add(

                new LessBundle("~/bundles/styles/view-site").Include(

                    "~/Content/Styles/Bootstrap/bootstrap-select.css",

                    "~/Content/Styles/LESS/Components/PageWrapper.less",

                    "~/Content/Styles/LESS/Grid.less",

                    "~/Content/Styles/LESS/ViewSite.less"));



            #endregion



            #region "Homepage"



            // Unlike its neighbours this is a StyleBundle rather than a LessBundle, with no CDN
            // path and default ordering. It combines two font files with a page stylesheet.
            bundles.Add(

                new StyleBundle("~/bundles/styles/homepage").Include(

                    "~/Content/Styles/Fonts/font-RobotoRegular.css",

                    "~/Content/Styles/Fonts/font-Server.less",

                    "~/Content/Styles/SCSS/Homepage.css"));



            // Just jQuery and Bootstrap, in that order, with a CDN path and the shared orderer.
            bundles.Add(

                 new ScriptBundle("~/scripts/Homepage", cdnLink + "/scripts/Homepage.min.js") { Orderer = bundleOrderer }.Include(

                     new List<string>()

                        {

                            "~/Scripts/jQuery/jquery-1.10.2.min.js",

                            "~/Scripts/Bootstrap/bootstrap.min.js"

                        }.ToArray()));



            #endregion



            #region "Profile"



            // Four profile styles. No Orderer is set, so default ordering applies when the bundle
            // is combined.
            bundles.Add(

                new LessBundle("~/Styles/profile", cdnLink + "/css/profile.min.css").Include(

                "~/Content/Styles/Jcrop/Jcrop.min.css",

                "~/Content/Styles/Bootstrap/bootstrap-select.css",

                "~/Content/Styles/LESS/Components/PageWrapper.less",

                "~/Content/Styles/LESS/Profile.less"));



            // Dialog (6), then upload adds 2 (8), tooltip adds none, and waiting popup adds 1 (9).
            // The five page files follow for 14. There is no Orderer, so the framework's default
            // ordering applies to these 14.
            bundles.Add(

                 new ScriptBundle("~/Scripts/profile", cdnLink + "/scripts/profile.min.js").Include(

                     scriptsDialog

                         .Union(scriptsUpload)

                         .Union(scriptsTooltip)

                         .Union(scriptsWaitingPopup)

                         .Union(

                             new List<string>()

                         {

                             "~/Scripts/Jcrop/Jcrop.min.js",

                             "~/Scripts/Bootstrap/bootstrap-select.min.js",

                             "~/Scripts/jQuery/jquery.validate.min.js",

                             "~/Scripts/User/EditProfile.js",

                             "~/Scripts/User/UserNotificationSettings.js"

                         }).ToArray()));



            // Four styles for the password change page. The password policy rules stylesheet sits
            // before the page-specific file.
            bundles.Add(

                new LessBundle("~/Styles/change-password", cdnLink + "/css/change-password.min.css").Include(

                "~/Content/Styles/Bootstrap/bootstrap-select.css",

                "~/Content/Styles/LESS/PasswordPolicyRules.less",

                "~/Content/Styles/LESS/Components/PageWrapper.less",

                "~/Content/Styles/LESS/ChangePassword.less"));



            // The core and waiting-popup files, followed by validation and three password scripts:
            // six files.
            bundles.Add(

                 new ScriptBundle("~/Scripts/change-password", cdnLink + "/scripts/change-password.min.js").Include(

                     scriptsWaitingPopup.Union(

                         new List<string>()

                         {

                             "~/Scripts/jQuery/jquery.validate.min.js",

                             "~/Scripts/Password/PasswordPolicy.js",

                             "~/Scripts/Password/ChangePassword.js",

                             "~/Scripts/Password/ShowHidePassword.js"

                         }).ToArray()

                 ));



            // Single stylesheet for viewing a user profile, with a CDN path and default ordering.
            bundles.Add(

                new LessBundle("~/Styles/view-user-profile", cdnLink + "/css/view-user-profile.min.css").Include(

                "~/Content/Styles/LESS/EditProfile.less"));



            // Single delete script, with a CDN path and default ordering.
            bundles.Add(

                    new ScriptBundle("~/Scripts/view-user-profile", cdnLink + "/scripts/view-user-profile.min.js").Include(

                        "~/Scripts/User/UserDelete.js"));



            #endregion



            #region "User and Group Management"



            #region "Add Group"



            // Five group page styles, from Bootstrap and fonts through the master stylesheet to
            // the group page file. Default ordering applies.
            bundles.Add(

                new LessBundle("~/Styles/AddGroup", cdnLink + "/css/AddGroup.min.css").Include(

                "~/Content/Styles/Bootstrap/bootstrap.min.css",

                "~/Content/Styles/Fonts/font-RobotoRegular.css",

                "~/Content/Styles/Fonts/font-server.less",

                "~/Content/Styles/LESS/NewMaster.less",

                "~/Content/Styles/LESS/GroupManagement.less"));



            // Four scripts passed straight to Include, with jQuery first. No Orderer is set, so
            // the framework's default ordering applies.
            bundles.Add(new ScriptBundle("~/Scripts/AddGroup", cdnLink + "/scripts/AddGroup.min.js").Include(

                      "~/Scripts/jQuery/jquery-1.10.2.min.js",

                      "~/Scripts/jQuery/jquery.validate.min.js",

                       "~/Scripts/Core/Server.Core.js",

                      "~/Scripts/Group/Group.js"



            ));



            #endregion



            #region "View Group"



            // Five styles for viewing a group, ending with the page-specific stylesheet.
            bundles.Add(

                new LessBundle("~/styles/ViewGroup", cdnLink + "/css/ViewGroup.min.css").Include(

                "~/Content/Styles/Bootstrap/bootstrap.min.css",

                "~/Content/Styles/Fonts/font-server.less",

                "~/Content/Styles/LESS/Grid.less",

                "~/Content/Styles/LESS/Components/PageWrapper.less",

                "~/Content/Styles/LESS/ViewGroup.less"));



            // The 22 widget paths followed by four page files make 26, none repeated.
            bundles.Add(

                 new ScriptBundle("~/scripts/ViewGroup", cdnLink + "/scripts/ViewGroup.min.js").Include(

                    essentialJSScripts

                    .Union(

                    new List<string>()

                        {

                            "~/Scripts/Bootstrap/bootstrap-select.min.js",

                            "~/Scripts/AngularJS/ej.widget.angular.min.js",

                            "~/Scripts/jQuery/jquery.validate.min.js",

                            "~/Scripts/Group/EditGroup.js"

                        }).ToArray()

                    

                    ));



            #endregion



            #region "Edit Group"



            // Three styles for editing a group: select plugin CSS, grid and group management.
            bundles.Add(

                new LessBundle("~/Styles/EditGroup", cdnLink + "/css/EditGroup.min.css").Include(

                     "~/Content/Styles/Bootstrap/bootstrap-select.css",

                    "~/Content/Styles/LESS/Grid.less",

                    "~/Content/Styles/LESS/GroupManagement.less"));



            // Here the four page files come first, so EditGroup.js is listed before the widget
            // scripts. essentialJSScripts adds 22 (26), the waiting-popup group adds none, and
            // upload adds tooltip and uploadbox (28). Dialog adds none, leaving 28 files.
            bundles.Add(

                 new ScriptBundle("~/Scripts/EditGroup", cdnLink + "/scripts/EditGroup.min.js").Include(

                     new List<string>()

                        {

                            "~/Scripts/Bootstrap/bootstrap-select.min.js",

                            "~/Scripts/AngularJS/ej.widget.angular.min.js",

                            "~/Scripts/jQuery/jquery.validate.min.js",

                            "~/Scripts/Group/EditGroup.js"

                        }.Union(essentialJSScripts)

                    .Union(scriptsWaitingPopup)

                        .Union(scriptsUpload)

                        .Union(scriptsDialog)

                        .ToArray()));



            #endregion



            #region "Delete Confirm"



            // Five styles for the delete confirmation view, with the master stylesheet listed
            // after the group management file.
            bundles.Add(

                new LessBundle("~/Styles/DeleteConfirm", cdnLink + "/css/DeleteConfirm.min.css").Include(

                    "~/Content/Styles/Bootstrap/bootstrap.min.css",

                "~/Content/Styles/Fonts/font-RobotoRegular.css",

                "~/Content/Styles/Fonts/font-server.less",

                "~/Content/Styles/LESS/GroupManagement.less",

                "~/Content/Styles/LESS/NewMaster.less"));



            // Five scripts, from jQuery and the easing plugin through to the group script, with
            // default ordering.
            bundles.Add(

                 new ScriptBundle("~/Scripts/DeleteConfirm", cdnLink + "/scripts/DeleteConfirm.min.js").Include(

                      "~/Scripts/jQuery/jquery-1.10.2.min.js",

                      "~/Scripts/jQuery/jquery.easing-1.3.min.js",

                       "~/Scripts/Core/Server.Core.js",

                      "~/Scripts/jQuery/jquery.validate.min.js",

                      "~/Scripts/Group/Group.js"



            ));





            #endregion



            #region "Edit Delete"



            // Same five styles as the AddGroup bundle, in the same order, under a different bundle
            // path and CDN file.
            bundles.Add(

                new LessBundle("~/Styles/EditDelete", cdnLink + "/css/EditDelete.min.css").Include(

                    "~/Content/Styles/Bootstrap/bootstrap.min.css",

                "~/Content/Styles/Fonts/font-RobotoRegular.css",

                "~/Content/Styles/Fonts/font-server.less",

                "~/Content/Styles/LESS/NewMaster.less",

                "~/Content/Styles/LESS/GroupManagement.less"));



            // Four scripts ending in the edit group script, served with default ordering.
            bundles.Add(

                 new ScriptBundle("~/Scripts/EditDelete", cdnLink + "/scripts/EditDelete.min.js").Include(

                      "~/Scripts/jQuery/jquery-1.10.2.min.js",

                      "~/Scripts/jQuery/jquery.easing-1.3.min.js",

                       "~/Scripts/Core/Server.Core.js",

                      "~/Scripts/Group/EditGroup.js"

            ));



            #endregion



            #region "Delete Group User"



            // Script-only entry: this region registers no matching style bundle.
            bundles.Add(

                 new ScriptBundle("~/Scripts/DeleteGroupUser", cdnLink + "/scripts/DeleteGroupUser.min.js").Include(

                      "~/Scripts/jQuery/jquery-1.10.2.min.js",

                      "~/Scripts/jQuery/jquery.easing-1.3.min.js",

                       "~/Scripts/Core/Server.Core.js",

                      "~/Scripts/Group/DeleteGroupUser.js")

            );





            #endregion



            #region "User AD Import"



            // Five styles for importing users from a directory, ending with the import page
            // stylesheet.
            bundles.Add(

                 new LessBundle("~/Styles/user-active-directory", cdnLink + "/css/user-active-directory.min.css").Include(

                     "~/Content/Styles/Bootstrap/bootstrap-select.css",

                    "~/Content/Styles/LESS/Components/PageWrapper.less",

                    "~/Content/Styles/LESS/Grid.less",

                    "~/Content/Styles/LESS/UserList.less",

                    "~/Content/Styles/LESS/ActiveDirectoryUserImport.less"));



            // The 22 widget paths plus the select plugin and the import script: 24 files.
            bundles.Add(

                 new ScriptBundle("~/Scripts/user-active-directory", cdnLink + "/scripts/user-active-directory.min.js").Include(

                    essentialJSScripts

                         .Union(

                        new List<string>()

                        {

                            "~/Scripts/Bootstrap/bootstrap-select.min.js",

                            "~/Scripts/User/ActiveDirectoryUserImport.js"

                        }).ToArray()));



            #endregion



            // Four styles for importing groups from a directory.
            bundles.Add(

                 new LessBundle("~/Styles/group-active-directory", cdnLink + "/css/group-active-directory.min.css").Include(

                     "~/Content/Styles/Bootstrap/bootstrap-select.css",

                    "~/Content/Styles/LESS/Components/PageWrapper.less",

                    "~/Content/Styles/LESS/Grid.less",

                    "~/Content/Styles/LESS/ActiveDirectory.less"));



            // Same shape as the user directory import scripts, with the group import script last:
            // 24 files.
            bundles.Add(

                 new ScriptBundle("~/Scripts/group-active-directory", cdnLink + "/scripts/group-active-directory.min.js").Include(

                    essentialJSScripts

                         .Union(

                        new List<string>()

                        {

                            "~/Scripts/Bootstrap/bootstrap-select.min.js",

                            "~/Scripts/Group/ActiveDirectoryGroupImport.js"

                        }).ToArray()));



            #region "User Import ImportCSV"



            // The style bundle path here is user-management-module, while the matching script
            // bundle below is user-management, so views must request each name separately.
            bundles.Add(

                 new LessBundle("~/Styles/user-management-module", cdnLink + "/css/user-management-module.min.css").Include(

                     "~/Content/Styles/Bootstrap/bootstrap-select.css",

                    "~/Content/Styles/LESS/Components/PageWrapper.less",

                    "~/Content/Styles/LESS/Grid.less",

                    "~/Content/Styles/LESS/UserList.less",

                    "~/Content/Styles/LESS/ImportUsersCSV.less"));



            // The 22 widget paths plus four page files give 26. The trailing comma after the last
            // entry is legal C#.
            bundles.Add(

                 new ScriptBundle("~/Scripts/user-management", cdnLink + "/scripts/user-management.min.js").Include(

                    essentialJSScripts

                         .Union(

                        new List<string>()

                        {

                            "~/Scripts/Bootstrap/bootstrap-select.min.js",

                            "~/Scripts/jQuery/jquery.validate.min.js",

                            "~/Scripts/User/UserManagement.js",

                             "~/Scripts/System/CheckMailSettings.js",

                        }).ToArray()));



            #endregion



            #region "User Database Import"



            // Four styles for importing users from a database.
            bundles.Add(

                 new LessBundle("~/Styles/user-database-import", cdnLink + "/css/user-database-import.min.css").Include(

                     "~/Content/Styles/Bootstrap/bootstrap-select.css",

                    "~/Content/Styles/LESS/Components/PageWrapper.less",

                    "~/Content/Styles/LESS/Grid.less",

                    "~/Content/Styles/LESS/UserImportDatabase.less"));



            // Worked trace: the checkbox group puts core and checkbox first, so here they precede
            // the jQuery plugins. essentialJSScripts adds its other 20 paths (22), and the tree
            // view group adds only the treeview widget (23). The repeated essentialJSScripts and
            // the waiting-popup group add nothing, and the three page files bring the total to 26.
            bundles.Add(

                 new ScriptBundle("~/Scripts/user-database-import", cdnLink + "/scripts/user-database-import.min.js").Include(



                    scriptsCheckbox

                    .Union(essentialJSScripts)

                        .Union(scriptsTreeView)

                        .Union(essentialJSScripts)

                        .Union(scriptsWaitingPopup)

                         .Union(

                        new List<string>()

                        {

                            "~/Scripts/Bootstrap/bootstrap-select.min.js",

                            "~/Scripts/jQuery/jquery.validate.min.js",

                            "~/Scripts/User/UserImportDatabase.js"

                        }).ToArray()

                    ));



            #endregion



            #region "Synchronize Users"



            // Four styles for the user and group sync page. The grid stylesheet is listed after
            // the page file here, unlike most bundles above.
            bundles.Add(

                 new LessBundle("~/Styles/users-groups-sync", cdnLink + "/css/users-groups-sync.min.css").Include(

                     "~/Content/Styles/Bootstrap/bootstrap-select.css",

                    "~/Content/Styles/LESS/Components/PageWrapper.less",

                    "~/Content/Styles/LESS/UsersGroupsSync.less",

                    "~/Content/Styles/LESS/Grid.less"));





            // Same shape as the sync styles above, with a different page stylesheet.
            bundles.Add(

                 new LessBundle("~/Styles/import-database-users-sync", cdnLink + "/css/import-database-users-sync.min.css").Include(

                     "~/Content/Styles/Bootstrap/bootstrap-select.css",

                    "~/Content/Styles/LESS/Components/PageWrapper.less",

                    "~/Content/Styles/LESS/ImportDatabaseUserSync.less",

                    "~/Content/Styles/LESS/Grid.less"));





            // 22 widget paths plus three page files: 25 files. No Orderer is set, so default
            // ordering applies.
            bundles.Add(

                new ScriptBundle("~/Scripts/synchronize-users", cdnLink + "/scripts/synchronize-users.min.js").Include(

                    essentialJSScripts

                         .Union(

                        new List<string>()

                        {

                            "~/Scripts/Bootstrap/bootstrap-select.min.js",

                            "~/Scripts/jQuery/jquery.validate.min.js",

                            "~/Scripts/User/SynchronizeUsers.js",

                        }).ToArray()));



            // Same makeup as synchronize-users apart from the page script, but this bundle sets
            // the shared orderer, so the listed order is kept.
            bundles.Add(

                new ScriptBundle("~/scripts/synchronize-groups", cdnLink + "/scripts/synchronize-groups.min.js") { Orderer = bundleOrderer }.Include(

                    essentialJSScripts

                         .Union(

                        new List<string>()

                        {

                            "~/Scripts/Bootstrap/bootstrap-select.min.js",

                            "~/Scripts/jQuery/jquery.validate.min.js",

                            "~/Scripts/Group/SynchronizeGroups.js",

                        }).ToArray()));



            #endregion





            #region "User Permission"



            // The 22 widget paths followed by the single filter widget: 23 files, with the filter
            // after the core modules it was listed without.
            bundles.Add(

                new ScriptBundle("~/scripts/user-permissions", cdnLink + "/scripts/user-permissions.min.js") { Orderer = bundleOrderer }.Include(

                      essentialJSScripts

                    .Union(scriptsExcelFilter)

                    .ToArray()));



            // Three styles with the shared orderer, ending with the permission page stylesheet.
            bundles.Add(

                new LessBundle("~/styles/user-permissions", cdnLink + "/css/user-permissions.min.css") { Orderer = bundleOrderer }.Include(

                      "~/Content/Styles/LESS/Components/PageWrapper.less",

                     "~/Content/Styles/LESS/Grid.less",

                     "~/Content/Styles/LESS/userpermission.less"));



            #endregion



            #endregion



            #region "Profile Management"



            #region "Profile"



            // Six profile management styles: image crop CSS, the select plugin, page wrapper, two
            // password policy files and the page file.
            bundles.Add(

                 new LessBundle("~/Styles/user-management-profile", cdnLink + "/css/user-management-profile.min.css").Include(

                     "~/Content/Styles/Jcrop/Jcrop.min.css",

                     "~/Content/Styles/Bootstrap/bootstrap-select.css",

                     "~/Content/Styles/LESS/Components/Pagewrapper.less",

                     "~/Content/Styles/LESS/PasswordPolicy.less",

                     "~/Content/Styles/LESS/PasswordPolicyRules.less",

                    "~/Content/Styles/LESS/UserManagementProfile.less"));



            // essentialJSScripts gives 22 paths. Dialog adds none, upload adds tooltip and
            // uploadbox (24), and tooltip and waiting popup add none. The eight page files follow,
            // for 32 in all. No Orderer is set, so default ordering applies.
            bundles.Add(

                 new ScriptBundle("~/Scripts/user-management-profile", cdnLink + "/scripts/user-management-profile.min.js").Include(

                     essentialJSScripts

                    .Union(scriptsDialog)

                        .Union(scriptsUpload)

                        .Union(scriptsTooltip)

                        .Union(scriptsWaitingPopup)

                         .Union(

                        new List<string>()

                        {

                            "~/Scripts/Jcrop/Jcrop.min.js",

                            "~/Scripts/Bootstrap/bootstrap-select.min.js",

                            "~/Scripts/jQuery/jquery.validate.min.js",

                            "~/Scripts/Password/PasswordPolicy.js",

                            "~/Scripts/User/UserManagementProfile.js",

                             "~/Scripts/User/UserDelete.js",

                             "~/Scripts/System/checkMailSettings.js",

                            "~/Scripts/Password/ShowHidePassword.js"

                        }).ToArray()));



            #endregion



            #endregion



            #region "Site Management"



            #region "Site List"



            // Four group list styles wrapped in a list only to call ToArray for Include.
            bundles.Add(

                new LessBundle("~/styles/groups", cdnLink + "/css/groups.min.css") { Orderer = bundleOrderer }.Include(

                         new List<string>()

                        {

                            "~/Content/Styles/Bootstrap/bootstrap-select.css",

                            "~/Content/Styles/LESS/GroupManagement.less",

                            "~/Content/Styles/LESS/Grid.less",

                            "~/Content/Styles/LESS/Components/PageWrapper.less"

                        }.ToArray()));



            // The 22 widget paths plus four page files: 26, with the group script last.
            bundles.Add(

                 new ScriptBundle("~/scripts/groups", cdnLink + "/scripts/groups.min.js") { Orderer = bundleOrderer }.Include(

                     essentialJSScripts

                    .Union(

                         new List<string>()

                        {

                            "~/Scripts/Bootstrap/bootstrap-select.min.js",

                            "~/Scripts/AngularJS/ej.widget.angular.min.js",

                            "~/Scripts/jQuery/jquery.validate.min.js",

                            "~/Scripts/Group/Group.js"

                        }).ToArray()));



            #endregion



            #endregion





            #region "Iframe"



            // Six styles for pages shown in an iframe. The theme and widget core CSS are listed
            // before Bootstrap, and the shared orderer keeps that order.
            bundles.Add(

                new LessBundle("~/styles/iframe", cdnLink + "/css/iframe.min.css") { Orderer = bundleOrderer }.Include(

                    "~/Content/Styles/EssentialJS/ej.theme.min.css",

                    "~/Content/Styles/EssentialJS/ej.widgets.core.min.css",

                    "~/Content/Styles/Bootstrap/bootstrap.min.css",

                    "~/Content/Styles/Fonts/font-RobotoRegular.css",

                     "~/Content/Styles/Fonts/font-server.less",

                    "~/Content/Styles/LESS/NewMaster.less"));



            // Four styles, the iframe set without the widget theme and core files.
            bundles.Add(

                new LessBundle("~/styles/ScheduleIframe", cdnLink + "/css/ScheduleIframe.min.css") { Orderer = bundleOrderer }.Include(

                     "~/Content/Styles/Bootstrap/bootstrap.min.css",

                        "~/Content/Styles/Fonts/font-RobotoRegular.css",

                        "~/Content/Styles/Fonts/font-server.less",

                "~/Content/Styles/LESS/NewMaster.less"));





            // Six jQuery, Angular and core files, then the core and waiting-popup widget files:
            // eight in all. The blank line and trailing comma inside the initializer are legal C#.
            bundles.Add(

                 new ScriptBundle("~/scripts/iframe", cdnLink + "/scripts/iframe.min.js") { Orderer = bundleOrderer }.Include(

                     new List<string>() {

                      "~/Scripts/jQuery/jquery-1.10.2.min.js",

                      "~/Scripts/jQuery/jquery.validate.min.js",

                      "~/Scripts/jQuery/jquery.easing-1.3.min.js",

                                "~/Scripts/jQuery/jquery.globalize.min.js",

                      "~/Scripts/AngularJS/angular.min.js",

                       "~/Scripts/Core/Server.Core.js",



                     }.Union(scriptsWaitingPopup).ToArray()));



            #endregion



            #region "Plan Details"

            // Single plan details stylesheet with the shared orderer.
            bundles.Add(

                  new LessBundle("~/bundles/styles/plandetails", cdnLink + "/css/plandetails.min.css") { Orderer = bundleOrderer }.Include(

                        "~/Content/Styles/LESS/PlanDetails.less"));

            // A second plan details stylesheet under its own bundle path; views choose between the
            // two by path.
            bundles.Add(

                     new LessBundle("~/bundles/styles/plandetails-boldbi", cdnLink + "/css/plandetails-boldbi.min.css") { Orderer = bundleOrderer }.Include(

                        "~/Content/Styles/LESS/PlanDetails_BoldBI.less"));





            // Single plan details script.
            bundles.Add(

                 new ScriptBundle("~/bundles/scripts/plandetails", cdnLink + "/scripts/plandetails.min.js") { Orderer = bundleOrderer }.Include(

                        "~/Scripts/Payment/PlanDetails.js"));



            // Two styles, the select plugin before the billing address page file.
            bundles.Add(

           new LessBundle("~/bundles/styles/billingaddress", cdnLink + "/css/billingaddress.min.css") { Orderer = bundleOrderer }.Include(

                  "~/Content/Styles/Bootstrap/bootstrap-select.css",

                  "~/Content/Styles/LESS/BillingAddress.less"));



            // Validation, then the select plugin, then the billing address page script, kept in
            // that order by the shared orderer.
            bundles.Add(

                 new ScriptBundle("~/bundles/scripts/billingaddress", cdnLink + "/scripts/billingaddress.min.js") { Orderer = bundleOrderer }.Include(

                     "~/Scripts/jQuery/jquery.validate.min.js",

                     "~/Scripts/Bootstrap/bootstrap-select.min.js",

                     "~/Scripts/Payment/BillingAddress.js"));



            // The bundle path says creditcarddetails, but the file it includes is the tenant
            // checkout stylesheet.
            bundles.Add(

                 new LessBundle("~/bundles/styles/creditcarddetails", cdnLink + "/css/creditcarddetails.min.css") { Orderer = bundleOrderer }.Include(

                        "~/Content/Styles/LESS/TenantCheckout.less"));



            // Single stylesheet for the card payment page.
            bundles.Add(

                 new LessBundle("~/bundles/styles/creditcardpay", cdnLink + "/css/creditcardpay.min.css") { Orderer = bundleOrderer }.Include(

                        "~/Content/Styles/LESS/CreditCardPay.less"));



            // Single script for the card payment page.
            bundles.Add(

                 new ScriptBundle("~/bundles/scripts/creditcardpay", cdnLink + "/scripts/creditcardpay.min.js") { Orderer = bundleOrderer }.Include(

                        "~/Scripts/Payment/CreditCardPay.js"));

            #endregion





            // Error Page 

            bundles.Add(

                new LessBundle("~/styles/error-page", cdnLink + "/css/error-page.min.css").Include(

                      "~/Content/Styles/LESS/ErrorPage.less"));



            // A plain StyleBundle of prebuilt .css files, with a CDN path and the framework's
            // default ordering.
            bundles.Add(

                new StyleBundle("~/bundles/Styles/error-page-new", cdnLink + "/css/error-page-new.min.css").Include(

                      "~/Content/Styles/Bootstrap/bootstrap.min.css",

                    "~/Content/Styles/Fonts/font-RobotoRegular.css",

                    "~/Content/Styles/scss/global.min.css",

                    "~/Content/Styles/scss/pages/footer-onpremise.min.css",

                    "~/Content/Styles/scss/pages/error/error-page.min.css"));





            // Base styles (6) plus four page files: 10. There is no CDN path, so this bundle is
            // always served from its local path.
            bundles.Add(

              new LessBundle("~/styles/system-configuration") { Orderer = bundleOrderer }.Include(

                    essentialJSStyles

                    .Union(new List<string>(){

                        "~/Content/Styles/Bootstrap/bootstrap-select.css",

                        "~/Content/Styles/Core.css",

                        "~/Content/Styles/scss/pages/serverconfiguration/systemsettings.min.css",

                        "~/Content/Styles/Less/Components/Radiobutton.less",

                    }).ToArray()));



            // Thirteen listed files, jQuery first. The dialog group adds six, since the jQuery
            // globalize plugin and the widget globalize module are different paths, and the
            // waiting-popup group adds one, for 20 files. There is no CDN path.
            bundles.Add(

                 new ScriptBundle("~/scripts/system-configuration") { Orderer = bundleOrderer }.Include(

                        new List<string>() {

                      "~/Scripts/jQuery/jquery-1.10.2.min.js",

                      "~/Scripts/jQuery/jquery.signalR-2.1.2.min.js",

                      "~/Scripts/jQuery/jquery.validate.min.js",

                      "~/Scripts/AngularJS/angular.min.js",

                      "~/Scripts/jQuery/jquery.easing-1.3.min.js",

                      "~/Scripts/jQuery/jquery.globalize.min.js",

                      "~/Scripts/jquery/jsrender.min.js",

                      "~/Scripts/Bootstrap/bootstrap.min.js",

                      "~/Scripts/Bootstrap/bootstrap-select.min.js",

                      "~/Scripts/Core/Server.Core.js",

                       "~/Scripts/Password/PasswordPolicy.js",

                      "~/Scripts/System/SystemSettings.js",

                         "~/Scripts/Password/ShowHidePassword.js"



                     }.Union(scriptsDialog).Union(scriptsWaitingPopup).ToArray()));





            // Base styles (6) plus seven page files: 13. There is no CDN path, and the shared
            // orderer keeps the add-tenant stylesheet last.
            bundles.Add(

              new LessBundle("~/styles/AddTenantIframe") { Orderer = bundleOrderer }.Include(

                    essentialJSStyles

                    .Union(new List<string>(){

                        "~/Content/Styles/Bootstrap/bootstrap-select.css",

                        "~/Content/Styles/Core.css",

                        "~/Content/Styles/Less/Components/Radiobutton.less",

                        "~/Content/Styles/Less/LoaderIcon.less",

                        "~/Content/Styles/scss/pages/serverconfiguration/systemsettings.min.css",

                        "~/Content/Styles/Less/Grid.less",

                        "~/Content/Styles/scss/pages/AddTenant.min.css",

                    }).ToArray()));





            // Eleven listed files, then dialog adds 6 (17) and waiting popup adds 1 (18).
            // essentialJSScripts adds 13 more, for 31. Its jsrender path, spelled with a jQuery
            // folder, differs in case from the jquery spelling listed here. Union compares
            // case-sensitively, so both spellings remain in the array passed to Include.
            bundles.Add(

                 new ScriptBundle("~/scripts/AddTenantIframe") { Orderer = bundleOrderer }.Include(

                        new List<string>() {

                      "~/Scripts/jQuery/jquery-1.10.2.min.js",

                      "~/Scripts/jQuery/jquery.validate.min.js",

                      "~/Scripts/jQuery/jquery.easing-1.3.min.js",

                      "~/Scripts/jQuery/jquery.globalize.min.js",

                      "~/Scripts/Bootstrap/bootstrap.min.js",

                      "~/Scripts/Bootstrap/bootstrap-select.min.js",

                      "~/Scripts/jquery/jsrender.min.js",

                      "~/Scripts/Core/Server.Core.js",

                      "~/Scripts/System/SystemSettings.js",

                      "~/Scripts/Password/ShowHidePassword.js",

                      "~/Scripts/Tenants/AddTenant.js"

                     }.Union(scriptsDialog).Union(scriptsWaitingPopup).Union(essentialJSScripts).ToArray()));



            // The only consumer of ej2ScriptsDialog. Its CDN path ends in .js rather than .min.js,
            // unlike the other script bundles.
            bundles.Add(

                 new ScriptBundle("~/bundles/scripts/ej2-dialog", cdnLink + "/scripts/ej2-dialog.js") { Orderer = bundleOrderer }.Include(

                     ej2ScriptsDialog.ToArray()));



            // Single prebuilt stylesheet for the unlock features page, with default ordering.
            bundles.Add(

                new LessBundle("~/bundles/Styles/unlock-features", cdnLink + "/css/unlock-features.min.css").Include(

                      "~/Content/Styles/scss/pages/unlockfeatures/unlockfeatures.min.css"));



            // Single page script wrapped in a list only to call ToArray for Include.
            bundles.Add(

                 new ScriptBundle("~/bundles/Scripts/unlock-features", cdnLink + "/scripts/unlock-features.min.js").Include(

                     new List<string>()

                        {

                            "~/Scripts/UnlockFeatures/UnlockFeatures.js"

                        }.ToArray()));



            // Single localization script with the shared orderer and no CDN path, so it is served
            // from its local bundle path.
            bundles.Add(

                new ScriptBundle("~/scripts/localizationcontent") { Orderer = bundleOrderer }.Include(

                        "~/Scripts/Core/LocalizationContent.js"));

        }



        /// <summary>

        /// Class to orderer the bundle files as per the order provided

        /// </summary>

        private class CustomBundleOrderer : IBundleOrderer

        {

            /// <summary>

            /// Method to order bundle files

            /// </summary>

            /// <param name="context">Bundle context</param>

            /// <param name="files">Files details</param>

            /// <returns>Ordered bundle files</returns>

            public IEnumerable<BundleFile> OrderFiles(BundleContext context, IEnumerable<BundleFile> files)

            {

                // Returns the files in the order they were included, dropping any later entry that
                // BundleFile's default equality treats as equal to an earlier one. Because include
                // order survives, the order of paths in each list above is the order they appear
                // in the combined output. The context argument is not used.
                return files.Distinct();

            }

        }

    }

}
