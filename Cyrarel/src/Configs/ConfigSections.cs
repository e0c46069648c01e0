using System.Configuration;

namespace Cyrarel.Configs
{
    /// <summary>
    /// An App.config entry identified by its name.
    /// </summary>
    public class NamedElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name => (string)this["name"];
    }

    /// <summary>
    /// The &lt;add&gt; entries of a settings section, keyed by name, in the order they are listed.
    /// </summary>
    public class NamedElementCollection<T> : ConfigurationElementCollection where T : NamedElement, new()
    {
        protected override ConfigurationElement CreateNewElement() => new T();

        protected override object GetElementKey(ConfigurationElement element) => ((T)element).Name;
    }

    /// <summary>
    /// A broadband plan; speeds are in bits per second and left out for an ADSL/VDSL plan.
    /// </summary>
    public class PlanElement : NamedElement
    {
        [ConfigurationProperty("downloadSpeed")]
        public long? DownloadSpeed => (long?)this["downloadSpeed"];

        [ConfigurationProperty("uploadSpeed")]
        public long? UploadSpeed => (long?)this["uploadSpeed"];
    }

    public class SiteElement : NamedElement
    {
        [ConfigurationProperty("url", IsRequired = true)]
        public string Url => (string)this["url"];
    }

    /// <summary>
    /// An iperf3 test server; the one marked isDefault is used when no other server answers.
    /// </summary>
    public class ServerElement : SiteElement
    {
        [ConfigurationProperty("isDefault", DefaultValue = false)]
        public bool IsDefault => (bool)this["isDefault"];
    }

    public class PlansConfigSection : ConfigurationSection
    {
        [ConfigurationProperty("plans", IsDefaultCollection = false)]
        public NamedElementCollection<PlanElement> Plans => (NamedElementCollection<PlanElement>)this["plans"];
    }

    public class ServersConfigSection : ConfigurationSection
    {
        [ConfigurationProperty("servers", IsDefaultCollection = false)]
        public NamedElementCollection<ServerElement> Servers => (NamedElementCollection<ServerElement>)this["servers"];
    }

    /// <summary>
    /// The sites that every full test pings and traces.
    /// </summary>
    public class PingSitesConfigSection : ConfigurationSection
    {
        [ConfigurationProperty("sites", IsDefaultCollection = false)]
        public NamedElementCollection<SiteElement> Servers => (NamedElementCollection<SiteElement>)this["sites"];
    }
}
