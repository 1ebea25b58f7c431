using System.IO;
using System.Web.Hosting;

namespace AmcWebService.Tests
{
    /// <summary>The host's request for the site under /Amc, whose folder is the test's.</summary>
    internal class SiteRequest : SimpleWorkerRequest
    {
        private readonly string _root;

        public SiteRequest(string root)
            : base("/Amc", root, "", "", TextWriter.Null)
        {
            _root = root;
        }

        public override string MapPath(string virtualPath) => Path.Combine(_root, virtualPath.Substring("/Amc".Length).TrimStart('/'));
    }
}
