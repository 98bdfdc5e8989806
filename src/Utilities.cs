/*
 * Keeps static state about the hosting form and reads it from the page's Xrm.Page script object
 * through Silverlight's HtmlPage interop. That state covers the organization, the service URL, the
 * record id, the entity name and the form type. The static constructor runs Init only when the
 * HTML document is ready; otherwise nothing is loaded until Init is called. GetServerUrl relies on
 * GetOrganization and isIFDOROnline to choose between a URL built from the page's own address and
 * the URL the context reports. GetAttributeValue and SetAttributeValue read and write single form
 * fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Browser;

namespace ActivityTimerApp
{
    public static class Utilities
    {
        /// <summary>
        /// Init sets this from Xrm.Page.ui.getFormType; BoolToVisibilityConverter collapses on a
        /// value of 4.
        /// </summary>
        private static int _formState;
        private static string _entityName;
        private static bool _isStop;
        static Guid entityId;
        private static string _serviceUrl;

        private static string _organizationName;
        public static int FormState
        {
            get { return _formState; }
            set { _formState = value; }
        }
        public static string EntityName
        {
            get { return _entityName; }
            set { _entityName = value; }
        }
        public static System.Guid EntityId
        {
            get { return entityId; }
            set { entityId = value; }
        }

        public static string ServiceUrl
        {
            get { return _serviceUrl; }
            set { _serviceUrl = value; }
        }

        public static string OrganizationName
        {
            get { return _organizationName; }
            set { _organizationName = value; }
        }


        static string subject;

        public static string Subject
        {
            get { return subject; }
            set { subject = value; }
        }

        static string userId;
        public static string UserId
        {
            get { return userId; }
            set { userId = value; }
        }
        static Utilities()
        {
            if (HtmlPage.Document.IsReady) //Scriptable objects will only work if HtmlPage.Document already exists.
            {
                Utilities.Init();
            }
        }

        public static void Init()
        {
            ScriptObject contextObject = GetContextObject();
            // Without a context object, Init stops here, so EntityId, EntityName and FormState
            // keep their earlier values.
            if (contextObject != null)
            {
                _organizationName = GetOrganization();
                _serviceUrl = GetServerUrl();
            }
            else
                return;
            // These lookups are outside any try block, so if Xrm.Page.data.entity is missing, the
            // exception leaves Init.
            ScriptObject Xrm = (ScriptObject)HtmlPage.Window.GetProperty("Xrm");
            ScriptObject Page = (ScriptObject)Xrm.GetProperty("Page");
            ScriptObject data = (ScriptObject)Page.GetProperty("data");
            ScriptObject entity = (ScriptObject)data.GetProperty("entity");

            string guid = (string)entity.Invoke("getId");
            // For a null or empty id, EntityId is left unchanged: Guid.Empty unless it was set
            // earlier.
            if (guid != null && guid != string.Empty)
                EntityId = new Guid(guid);

            Utilities.EntityName = GetEntityType();
            ScriptObject ui = (ScriptObject)Page.GetProperty("ui");
            // Convert.ToInt32 accepts whatever numeric type the script bridge returns.
            int formtype = Convert.ToInt32(ui.Invoke("getFormType"));
            Utilities.FormState = formtype;
        }
        #region "Silverlight Helpers"
        /// <summary>
        /// When the context is null, Invoke throws and the catch turns that into String.Empty.
        /// </summary>
        public static string GetOrganization()
        {
            try
            {
                ScriptObject contextObject = GetContextObject();
                string orgname = (string)contextObject.Invoke("getOrgUniqueName");
                return orgname;
            }
            catch
            {
                return String.Empty;
            }
        }
        public static string GetServerUrl()
        {
            // Loads the organization name first, because the on-premises URL below ends with it.
            if (String.IsNullOrEmpty(Utilities.OrganizationName))
            {
                _organizationName = GetOrganization();
            }
            ScriptObject contextObject = GetContextObject();
            string url = string.Empty;
            // Falls back to getClientUrl when calling getServerUrl throws.
            try
            {
                url = (string)contextObject.Invoke("getServerUrl");
            }
            catch (Exception)
            {
                url = (string)contextObject.Invoke("getClientUrl");
            }
            Uri uri = HtmlPage.Document.DocumentUri;
            if (!isIFDOROnline())
                return uri.Scheme + "://" + uri.Host + ":" + uri.Port + "/" + _organizationName;
            else
                return url;
        }
        #endregion
        public static bool isIFDOROnline()
        {
            string organization = GetOrganization();

            Uri uri = HtmlPage.Document.DocumentUri;
            if (uri.Host.IndexOf(organization) >= 0)
            {
                // The port is matched as text anywhere in the URL; if the organization name never
                // appears after it, the name sits only in the host, and the result is false.
                int indexOfPort = uri.AbsoluteUri.IndexOf(uri.Port.ToString());
                if (indexOfPort >= 0)
                {
                    if (uri.AbsoluteUri.Substring(indexOfPort).IndexOf(organization) == -1)
                    {
                        return false;
                    }
                }

                int indexOfFirstDot = uri.Host.IndexOf('.');
                if (indexOfFirstDot > 0 && uri.Host.Substring(0, indexOfFirstDot).ToLower() == organization.ToLower())
                {
                    return true;
                }
            }

            // Fallback: the result is true when the URL lacks either the organization name or the
            // port text, and false only when both appear.
            if (uri.AbsoluteUri.IndexOf(organization) == -1 || uri.AbsoluteUri.IndexOf(uri.Port.ToString()) == -1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns null if any step throws, for example when the window has no Xrm object.
        /// </summary>
        private static ScriptObject GetContextObject()
        {
            try
            {
                ScriptObject Xrm = (ScriptObject)HtmlPage.Window.GetProperty("Xrm");
                ScriptObject Page = (ScriptObject)Xrm.GetProperty("Page");
                ScriptObject context = (ScriptObject)Page.GetProperty("context");
                return context;
            }
            catch
            {
                return null;
            }
        }
        public static string GetEntityType()
        {
            // Comes from the Silverlight init parameters, not from Xrm; a missing "typename" key
            // makes the dictionary indexer throw.
            return App.Current.Host.InitParams["typename"];

        }
        /// <summary>
        /// Returns null both for an empty field and for an unknown attribute or a failed call, so
        /// callers cannot tell these apart.
        /// </summary>
        public static object GetAttributeValue(string AttributeName)
        {
            try
            {
                ScriptObject Xrm = (ScriptObject)HtmlPage.Window.GetProperty("Xrm");
                ScriptObject Page = (ScriptObject)Xrm.GetProperty("Page");
                ScriptObject attributes = (ScriptObject)Page.Invoke("getAttribute", new object[] { AttributeName });
                object value = attributes.Invoke("getValue");
                return value;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// No try block here, so an unknown attribute name throws to the caller.
        /// </summary>
        public static void SetAttributeValue(string strAttribute, object value)
        {
            ScriptObject Xrm = (ScriptObject)HtmlPage.Window.GetProperty("Xrm");
            ScriptObject Page = (ScriptObject)Xrm.GetProperty("Page");
            ScriptObject attributes = (ScriptObject)Page.Invoke("getAttribute", new object[] { strAttribute });
            attributes.Invoke("setValue", new object[] { value });
        }
    }
}
