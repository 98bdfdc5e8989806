// Stand-in for SilverlightCRMHelper, the CRM 2011 SOAP helper library: queries of the stand-in organization
// at Xrm.Page.context's server URL, answered on the page's UI thread.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Browser;
using System.Windows.Threading;
using Crm;
using SilverlightCRMHelper.Model;

namespace SilverlightCRMHelper.Model
{
    public enum ConditionOperator
    {
        Equal
    }

    public class ConditionExpression
    {
        public string AttributeName { get; set; }

        public ConditionOperator Operator { get; set; }

        public ObservableCollection<object> Values { get; set; }
    }

    public class FilterExpression
    {
        public ObservableCollection<ConditionExpression> Conditions { get; set; }
    }

    public class ColumnSet
    {
        public bool AllColumns { get; set; }
    }

    public class QueryExpression
    {
        public ColumnSet ColumnSet { get; set; }

        public string EntityName { get; set; }

        public FilterExpression Criteria { get; set; }
    }

    public class Entity
    {
        private readonly Dictionary<string, object> _attributes;

        public Entity(Dictionary<string, object> attributes)
        {
            _attributes = attributes;
        }

        public Dictionary<string, object> Attributes
        {
            get { return _attributes; }
        }

        public object this[string attributeName]
        {
            get { return _attributes[attributeName]; }
        }
    }

    public class OrganizationServiceClient
    {
        public OrganizationServiceClient(Uri address)
        {
            Address = address;
        }

        public Uri Address { get; private set; }
    }

    public class CreateCompletedEventArgs : EventArgs
    {
    }
}

namespace SilverlightCRMHelper
{
    public static class SilverlightUtility
    {
        /// <summary>A client for the page's organization</summary>
        public static OrganizationServiceClient GetSoapService()
        {
            ScriptObject page = (ScriptObject)((ScriptObject)HtmlPage.Window.GetProperty("Xrm")).GetProperty("Page");
            string serverUrl = (string)((ScriptObject)page.GetProperty("context")).Invoke("getClientUrl");
            return new OrganizationServiceClient(new Uri(serverUrl + "/XRMServices/2011/Organization.svc/web"));
        }
    }

    public static class CrmHelper
    {
        /// <summary>Takes the records of query.EntityName that meet every condition, and calls back on the UI thread</summary>
        public static void RetrieveMultiple(OrganizationServiceClient service, QueryExpression query, Action<ObservableCollection<Entity>> callback)
        {
            Organization organization = Organization.At(service.Address, "/XRMServices/2011/Organization.svc/web");
            ObservableCollection<Entity> records = new ObservableCollection<Entity>(organization.RecordsOf(query.EntityName)
                .Where(record => query.Criteria.Conditions.All(condition => record.ContainsKey(condition.AttributeName) && Equals(record[condition.AttributeName], condition.Values[0])))
                .Select(record => new Entity(record)));
            Dispatcher.Current.BeginInvoke(() => callback(records));
        }
    }
}
