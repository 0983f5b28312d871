using System;
using System.Windows.Forms;
using Brarovo.VideoUtils;
using Brarovo.VideoUtils.Protocol;
using Microsoft.Win32;
using Xunit;

namespace VideoUtils.Tests
{
    /// <summary>
    /// The D-Link drivers on a machine without their ActiveX controls.
    /// </summary>
    public class DLinkTests
    {
        private static IPCameraSettings Settings(VideoDriverType model, CameraFixture camera)
        {
            return new IPCameraSettings
            {
                Id = Guid.NewGuid().ToString(),
                DriverName = VideoDriverType.GetFirstDriverName(model.ModelName),
                ModelName = model.ModelName,
                CameraIP = camera.CameraIP,
                Login = camera.Login,
                Password = camera.Password
            };
        }

        [Fact]
        public void DLink2121CreateViewInstallsFromCameraOnceThenReportsUnregistered()
        {
            using (var camera = new CameraFixture())
            using (var parent = new Form())
            {
                var config = Settings(VideoDriverType.DLink_DCS2121, camera);
                var driver = IPCameraFactory.Create(config.DriverName, config.ModelName);
                Assert.IsType<DLink2121>(driver);

                var ex = Assert.Throws<Exception>(() => driver.CreateView(parent, config));
                Assert.Equal(TestUi.Text("DLink2121UnregisteredComponentDcsCliCtrl"), ex.Message);
                Assert.Equal(1, camera.CountLines("GET /dcsclictrl.cab"));
                Assert.Empty(parent.Controls);

                // A failed install is remembered: the next view does not fetch the cab again.
                ex = Assert.Throws<Exception>(() => driver.CreateView(parent, config));
                Assert.Equal(TestUi.Text("DLink2121UnregisteredComponentDcsCliCtrl"), ex.Message);
                Assert.Equal(1, camera.CountLines("GET /dcsclictrl.cab"));
            }
        }

        [Fact]
        public void DLink950CreateViewWithoutViewerReportsUnregisteredBeforeLogin()
        {
            using (var camera = new CameraFixture())
            using (var parent = new Form())
            {
                var config = Settings(VideoDriverType.DLink_DCS950, camera);
                var driver = IPCameraFactory.Create(VideoDriverType.DLinkDcsCliCtrlCameraDriver, config.ModelName);
                Assert.IsType<DLink950>(driver);

                var ex = Assert.Throws<Exception>(() => driver.CreateView(parent, config));
                Assert.Equal(TestUi.Text("DLink950UnregisteredComponentCSViewer"), ex.Message);
                Assert.Empty(parent.Controls);
                Assert.Equal(0, camera.CountLines("POST "));
                // Disposing a camera whose viewer was never built releases nothing and throws nothing.
                driver.Dispose();
            }
        }

        [Fact]
        public void DLink950CreateViewAfterInitPutsViewerAndMenuInParent()
        {
            const string ViewerClsid = "CLSID\\{EFFDEEEC-F9E1-4461-91D2-DAEB8CC595F1}";
            Registry.ClassesRoot.CreateSubKey(ViewerClsid).Close();
            try
            {
                using (var camera = new CameraFixture())
                using (var parent = new Form())
                {
                    var config = Settings(VideoDriverType.DLink_DCS950, camera);
                    var driver = new DLink950();
                    // Init builds the viewer without a parent; its login calls need the ActiveX control, absent here.
                    Assert.ThrowsAny<Exception>(() => driver.Init(config));

                    Assert.True(driver.CreateView(parent, config));
                    var view = driver.GetControl();
                    Assert.Same(parent, view.Parent);
                    Assert.Single(view.Controls);
                    Assert.Equal(2, view.ContextMenu.MenuItems.Count);
                }
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree(ViewerClsid, false);
            }
        }
    }
}
