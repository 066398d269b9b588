using System.IO;
using Xunit;

namespace sTFTPnet.Tests
{
    public class BuildTests
    {
        [Fact]
        public void BothExesLandInTheGuiOutputFolderAndForm1Opens()
        {
            Assert.True(File.Exists(Path.Combine(Helpers.Bin, "sTFTPnet.exe")));
            Assert.True(File.Exists(Path.Combine(Helpers.Bin, "sTFTPnetGUI.exe")));
            using (var form = new sTFTPnetGUI.Form1())
            {
                Assert.Equal(jp.dip.rocketeer.Common.GetVersion.ToStr(), form.Text);
                Assert.Contains(" ver.", form.Text);
                Assert.Equal("Load", form.Controls["buttonLoad"].Text);
            }
        }
    }
}
