// Stand-in for Silverlight's WCF Data Services client (System.Data.Services.Client), reading the stand-in
// CRM organization over its OData root as CRM 2011's OrganizationData.svc serves it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using Crm;

namespace System.Data.Services.Client
{
    public class DataServiceContext
    {
        private readonly Uri _serviceRoot;

        public DataServiceContext(Uri serviceRoot)
        {
            _serviceRoot = serviceRoot;
        }

        public bool IgnoreMissingProperties { get; set; }

        /// <summary>The records of the entity set; read when the query runs</summary>
        public IQueryable<T> CreateQuery<T>(string entitySetName)
        {
            return Read<T>(entitySetName).AsQueryable();
        }

        public void EndSaveChanges(IAsyncResult asyncResult)
        {
            throw new NotSupportedException("No save was begun");
        }

        /// <summary>Entity set SchemaNameSet is entity schemaname; property SchemaName is attribute schemaname</summary>
        private IEnumerable<T> Read<T>(string entitySetName)
        {
            Organization organization = Organization.At(_serviceRoot, "/XRMServices/2011/OrganizationData.svc");
            string entityName = entitySetName.Substring(0, entitySetName.Length - "Set".Length).ToLowerInvariant();
            foreach (Dictionary<string, object> record in organization.RecordsOf(entityName))
            {
                T item = Activator.CreateInstance<T>();
                foreach (KeyValuePair<string, object> attribute in record)
                {
                    PropertyInfo property = typeof(T).GetProperties().FirstOrDefault(p => p.Name.ToLowerInvariant() == attribute.Key);
                    if (property != null)
                        property.SetValue(item, attribute.Value == null ? null : Convert.ChangeType(attribute.Value, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType));
                    else if (!IgnoreMissingProperties)
                        throw new InvalidOperationException("The property '" + attribute.Key + "' does not exist on type '" + typeof(T).FullName + "'.");
                }
                yield return item;
            }
        }
    }

    public class LoadCompletedEventArgs : AsyncCompletedEventArgs
    {
        public LoadCompletedEventArgs(Exception error)
            : base(error, false, null)
        {
        }
    }

    public class DataServiceCollection<T> : ObservableCollection<T>
    {
        private readonly Dispatcher _dispatcher = Dispatcher.Current;

        public event EventHandler<LoadCompletedEventArgs> LoadCompleted;

        /// <summary>Runs the query later on the UI thread, fills the collection and raises LoadCompleted</summary>
        public void LoadAsync(IQueryable<T> query)
        {
            _dispatcher.BeginInvoke(() =>
            {
                Exception error = null;
                try
                {
                    foreach (T item in query)
                        Add(item);
                }
                catch (Exception e)
                {
                    error = e;
                }
                LoadCompleted(this, new LoadCompletedEventArgs(error));
            });
        }
    }
}
