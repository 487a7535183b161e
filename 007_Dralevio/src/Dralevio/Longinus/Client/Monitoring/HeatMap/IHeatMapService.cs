/*
 * WCF heat map contract: Initialize takes screenshot names and a resolution, AddHitPoint records a
 * pixel position against a screenshot name, and MakeScreenshot takes a name.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Dralevio.Longinus.Client.Monitoring.HeatMap
{
    [ServiceContract]
    public interface IHeatMapService
    {
        [OperationContract]
        void AddHitPoint(string screenShotName, int posX, int posY);

        [OperationContract]
        void Initialize(IEnumerable<string> screenshotNames, int resolutionX, int resolutionY);

        [OperationContract]
        void MakeScreenshot(string screenshotName);
    }
}
