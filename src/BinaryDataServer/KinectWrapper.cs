/*
 * Wraps one shared Kinect runtime for the whole process. Startup creates it on the first call,
 * turning on skeleton tracking and opening a 640x480 color stream and a 320x240
 * depth-with-player-index stream. Its events pass subscriptions straight to the runtime's frame
 * events. It also maps skeleton joints to pixel positions in the color image, and shutdown
 * uninitializes the runtime.
 */
using System;
using System.Windows;
using Point = System.Windows.Point;
using Microsoft.Research.Kinect.Nui;

namespace KinectCS
{
    public class KinectWrapper
    {
        private static Object sync_object = new Object();
        private static KinectWrapper instance = null;

        private Runtime core_;

        /// <summary>
        /// The lock makes concurrent first calls build only one instance; later calls return that
        /// same object.
        /// </summary>
        public static KinectWrapper Startup()
        {
            lock (sync_object)
            {
                if (instance == null) {
                    instance = new KinectWrapper();
                }
            }
            return instance;
        }

        protected Runtime Core
        {
            get { return this.core_; }
        }

        // Events
        public event EventHandler<SkeletonFrameReadyEventArgs> SkeletonReady
        {
            add { this.Core.SkeletonFrameReady += value; }
            remove { this.Core.SkeletonFrameReady -= value; }
        }
        public event EventHandler<ImageFrameReadyEventArgs> VideoReady
        {
            add { this.Core.VideoFrameReady += value; }
            remove { this.Core.VideoFrameReady -= value; }
        }

        /// <summary>
        /// If Initialize throws InvalidOperationException the constructor returns early with no
        /// streams open; a failure opening either stream is ignored, so the object is constructed
        /// either way.
        /// </summary>
        protected KinectWrapper() {
            this.core_ = new Runtime();

            try {
                this.Core.Initialize(RuntimeOptions.UseDepthAndPlayerIndex | RuntimeOptions.UseSkeletalTracking | RuntimeOptions.UseColor);
            }
            catch (InvalidOperationException) {
                return;
            }

            try {
                this.Core.VideoStream.Open(ImageStreamType.Video, 2, ImageResolution.Resolution640x480, ImageType.Color);
                this.Core.DepthStream.Open(ImageStreamType.Depth, 2, ImageResolution.Resolution320x240, ImageType.DepthAndPlayerIndex);
            }
            catch (InvalidOperationException) {
            }
        }

        public void shutdown() {
            this.Core.Uninitialize();
        }

        /// <summary>
        /// Slots are filled in the order skeleton.Joints enumerates them, so callers that index the
        /// result by JointID rely on that order.
        /// </summary>
        public Point[] getDisplayPositions(SkeletonData skeleton) {
            Point[] points = new Point[20];
            int cnt = 0;
            foreach (Joint joint in skeleton.Joints) {
                points[cnt++] = this.getDisplayPosition(joint);
            }
            return points;
        }

        /// <summary>
        /// The depth coordinates are scaled to the 320x240 depth image, e.g. 0.5, 0.25 becomes
        /// pixel 160, 60, then mapped to a 640x480 color pixel with a default view area and depth
        /// value 0.
        /// </summary>
        public Point getDisplayPosition(Joint joint) {
            float depthX, depthY;
            this.Core.SkeletonEngine.SkeletonToDepthImage(joint.Position, out depthX, out depthY);
            depthX *= 320;
            depthY *= 240;
            int x, y;
            this.Core.NuiCamera.GetColorPixelCoordinatesFromDepthPixel(ImageResolution.Resolution640x480, new ImageViewArea(), (int)depthX, (int)depthY, 0, out x, out y);
            
            return new Point(x, y);
        }

    }
}
