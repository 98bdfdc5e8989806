using System;
using System.Data.Services.Client;
using System.Linq;

namespace ActivityTimerService.Model
{
    /// <summary>
    /// The OData proxy of the ActivityTimer service on CRM's OrganizationData.svc
    /// </summary>
    public partial class ATContext : DataServiceContext
    {
        public ATContext(Uri serviceRoot)
            : base(serviceRoot)
        {
        }

        public IQueryable<lantebex_activitytimersettings> lantebex_activitytimersettingsSet
        {
            get { return CreateQuery<lantebex_activitytimersettings>("lantebex_activitytimersettingsSet"); }
        }
    }

    public partial class lantebex_activitytimersettings
    {
        public string lantebex_activitytype { get; set; }

        public bool? lantebex_AutoTimer { get; set; }

        public int? lantebex_FixedClock { get; set; }

        public bool? lantebex_Notes { get; set; }
    }

    public partial class lantebex_licensing
    {
    }
}
