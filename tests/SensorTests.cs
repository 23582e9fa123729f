using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Microsoft.Research.Kinect.Nui;
using Xunit;

namespace KinectCS.Tests {
    public class SensorTests {
        [Fact]
        public void RecordedFrameGivesPoseAndDisplayPositions() {
            // User 3: HipCenter, Spine, ShoulderCenter and Head, then the other 16 joints at 0 0 0.
            string recording = Path.GetTempFileName();
            // HipCenter to Spine is (-0.3, 0.4, 0), length 0.5, so its unit direction is (-0.6,
            // 0.8, 0); ShoulderCenter to Head is (0, 0.2, 0), giving (0, 1, 0).
            File.WriteAllText(recording, "3 0.3 -0.6 2  0 -0.2 2  0 -0.2 2  0 0 2" + string.Concat(Enumerable.Repeat(" 0 0 0", 16)) + "\n");
            // Initialize of the playback runtime reads the recording from this variable.
            Environment.SetEnvironmentVariable("KINECT_RECORDING", recording);

            KinectWrapper kinect = KinectWrapper.Startup();
            SkeletonData skeleton = null;
            ManualResetEvent received = new ManualResetEvent(false);
            kinect.SkeletonReady += delegate(object sender, SkeletonFrameReadyEventArgs e) {
                skeleton = e.SkeletonFrame.Skeletons[0];
                received.Set();
            };
            Assert.True(received.WaitOne(5000));
            kinect.shutdown();
            Assert.Equal(3, skeleton.UserIndex);

            // HipCenter to Spine, Spine to ShoulderCenter (zero length), ShoulderCenter to Head.
            float[] pose = PlayerPose.parse(skeleton);
            Assert.Equal(57, pose.Length);
            Assert.Equal(new double[] { -0.6, 0.8, 0, 0, 0, 0, 0, 1, 0 }, pose.Take(9).Select(v => Math.Round(v, 5)));

            // The Head stands straight in front of the sensor, so at the centre of the 640x480 image.
            Point[] points = kinect.getDisplayPositions(skeleton);
            // HipCenter at X 0.3, Y -0.6, Z 2 projects to about 0.634 and 0.857 of the 320x240
            // depth image, pixel (202, 205), doubled for 640x480.
            Assert.Equal(new Point(404, 410), points[(int)JointID.HipCenter]);
            Assert.Equal(new Point(320, 240), points[(int)JointID.Head]);
        }
    }
}
