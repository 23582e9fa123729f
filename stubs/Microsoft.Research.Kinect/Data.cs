// Stand-in for the Kinect for Windows SDK beta: the options, kinds and frame data that the program uses,
// filled by the playback in Runtime.cs.
using System;
using System.Collections;

namespace Microsoft.Research.Kinect.Nui {
    [Flags]
    public enum RuntimeOptions {
        UseDepthAndPlayerIndex = 1,
        UseColor = 2,
        UseSkeletalTracking = 4
    }

    public enum ImageStreamType { Video, Depth }

    public enum ImageResolution { Resolution320x240, Resolution640x480 }

    public enum ImageType { Color, DepthAndPlayerIndex }

    public enum SkeletonTrackingState { Tracked }

    public enum JointID {
        HipCenter, Spine, ShoulderCenter, Head,
        ShoulderLeft, ElbowLeft, WristLeft, HandLeft,
        ShoulderRight, ElbowRight, WristRight, HandRight,
        HipLeft, KneeLeft, AnkleLeft, FootLeft,
        HipRight, KneeRight, AnkleRight, FootRight
    }

    public struct ImageViewArea {
    }

    public struct Vector {
        public float X;
        public float Y;
        public float Z;

        public Vector(float x, float y, float z) {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }
    }

    public struct Joint {
        public JointID ID;
        public Vector Position;
    }

    public class JointsCollection : IEnumerable {
        private Joint[] joints;

        public JointsCollection(Joint[] joints) {
            this.joints = joints;
        }

        public Joint this[JointID id] {
            get { return this.joints[(int)id]; }
        }

        public IEnumerator GetEnumerator() {
            return this.joints.GetEnumerator();
        }
    }

    public class SkeletonData {
        public SkeletonData(int userIndex, JointsCollection joints) {
            this.UserIndex = userIndex;
            this.Joints = joints;
        }

        /// <summary>
        /// This stub reports every skeleton as Tracked, unlike the SDK, which can also mark a
        /// skeleton NotTracked or PositionOnly, so code that checks TrackingState never meets those
        /// cases during playback.
        /// </summary>
        public SkeletonTrackingState TrackingState {
            get { return SkeletonTrackingState.Tracked; }
        }
        public int UserIndex { get; private set; }
        public JointsCollection Joints { get; private set; }
    }

    public class SkeletonFrame {
        public SkeletonFrame(SkeletonData[] skeletons) {
            this.Skeletons = skeletons;
        }

        public SkeletonData[] Skeletons { get; private set; }
    }

    public class SkeletonFrameReadyEventArgs : EventArgs {
        public SkeletonFrameReadyEventArgs(SkeletonFrame frame) {
            this.SkeletonFrame = frame;
        }

        public SkeletonFrame SkeletonFrame { get; private set; }
    }

    public struct PlanarImage {
        public int Width;
        public int Height;
        public int BytesPerPixel;
        public byte[] Bits;

        public PlanarImage(int width, int height, int bytesPerPixel) {
            this.Width = width;
            this.Height = height;
            this.BytesPerPixel = bytesPerPixel;
            this.Bits = new byte[width * height * bytesPerPixel];
        }
    }

    public class ImageFrame {
        public ImageFrame(PlanarImage image) {
            this.Image = image;
        }

        public PlanarImage Image { get; private set; }
    }

    public class ImageFrameReadyEventArgs : EventArgs {
        public ImageFrameReadyEventArgs(ImageFrame frame) {
            this.ImageFrame = frame;
        }

        public ImageFrame ImageFrame { get; private set; }
    }
}
