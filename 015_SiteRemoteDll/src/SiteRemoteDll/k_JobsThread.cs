using SiteKioskRuntimeLib;

namespace SiteRemoteDll
{
    class k_JobsThread
    {
        public void SetSiteKiosk(ISiteKiosk ak_SiteKiosk) { }
        public void Start() { }
        public void Abort() { }
    }
}
