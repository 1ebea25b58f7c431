// Stand-in for IIS's own Microsoft.Web.Administration library (not served by any package registry).
// It reads IIS's applicationHost.config format (system.applicationHost/sites/site) from the file
// named by the environment variable APPLICATIONHOST_CONFIG, by default IIS's own
// %windir%\system32\inetsrv\config\applicationHost.config, and writes it back on CommitChanges.
// A site's State is its serverAutoStart attribute; Start and Stop set it and save at once.
// Only the members the AMC Manager service and the AmpManager utility call are here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ObjectState
    {
        Started = 1,
        Stopped = 3,
        Unknown = 4
    }

    public sealed class ServerManager : IDisposable
    {
        private readonly string _path;
        private readonly XDocument _document;

        public ServerManager()
        {
            _path = Environment.GetEnvironmentVariable("APPLICATIONHOST_CONFIG");
            if(string.IsNullOrEmpty(_path))
            {
                _path = Environment.ExpandEnvironmentVariables(@"%windir%\system32\inetsrv\config\applicationHost.config");
            }
            _document = XDocument.Load(_path);
            var sites = _document.Root.Element("system.applicationHost")?.Element("sites");
            Sites = sites == null ? new List<Site>() : sites.Elements("site").Select(e => new Site(this, e)).ToList();
        }

        public List<Site> Sites { get; }

        public void CommitChanges()
        {
            _document.Save(_path);
        }

        public void Dispose()
        {
        }
    }

    public sealed class Site
    {
        private readonly ServerManager _manager;
        private readonly XElement _element;

        internal Site(ServerManager manager, XElement element)
        {
            _manager = manager;
            _element = element;
            Applications = element.Elements("application").Select(e => new Application(e)).ToList();
            Bindings = (element.Element("bindings")?.Elements("binding") ?? Enumerable.Empty<XElement>()).Select(e => new Binding(e)).ToList();
        }

        public long Id => (long?)_element.Attribute("id") ?? 0;

        public List<Application> Applications { get; }

        public List<Binding> Bindings { get; }

        public ObjectState State => (bool?)_element.Attribute("serverAutoStart") == false ? ObjectState.Stopped : ObjectState.Started;

        public ObjectState Start()
        {
            _element.SetAttributeValue("serverAutoStart", "true");
            _manager.CommitChanges();
            return State;
        }

        public ObjectState Stop()
        {
            _element.SetAttributeValue("serverAutoStart", "false");
            _manager.CommitChanges();
            return State;
        }
    }

    public sealed class Application
    {
        private readonly XElement _element;

        internal Application(XElement element)
        {
            _element = element;
            VirtualDirectories = element.Elements("virtualDirectory").Select(e => new VirtualDirectory(e)).ToList();
        }

        public string Path => (string)_element.Attribute("path");

        public List<VirtualDirectory> VirtualDirectories { get; }
    }

    public sealed class VirtualDirectory
    {
        private readonly XElement _element;

        internal VirtualDirectory(XElement element)
        {
            _element = element;
        }

        public string PhysicalPath => (string)_element.Attribute("physicalPath");
    }

    public sealed class Binding
    {
        private readonly XElement _element;

        internal Binding(XElement element)
        {
            _element = element;
        }

        public string Protocol => (string)_element.Attribute("protocol");

        public string BindingInformation
        {
            get { return (string)_element.Attribute("bindingInformation"); }
            set { _element.SetAttributeValue("bindingInformation", value); }
        }

        /// <summary>
        /// "ip:port:host" as IIS writes it for http and https ("*" is any address); null for other forms.
        /// </summary>
        public IPEndPoint EndPoint
        {
            get
            {
                var parts = (BindingInformation ?? string.Empty).Split(':');
                if(parts.Length != 3 || !int.TryParse(parts[1], out var port)) return null;
                return new IPEndPoint(parts[0] == "*" || parts[0] == string.Empty ? IPAddress.Any : IPAddress.Parse(parts[0]), port);
            }
        }
    }
}
