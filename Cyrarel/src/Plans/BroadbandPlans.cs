/*
 * Reads the PlansSection configuration entries and turns each into a Plan holding its name,
 * download speed and upload speed.
 */
using Cyrarel.Configs;
using System.Configuration;
using System.Linq;

namespace Cyrarel.Plans
{
    public static class BroadbandPlans
    {
        public static Plan[] Plans => (ConfigurationManager.GetSection("PlansSection") as PlansConfigSection).Plans
               .OfType<PlanElement>().Select(x => new Plan(x.Name, x.DownloadSpeed, x.UploadSpeed)).ToArray();
    }
}
