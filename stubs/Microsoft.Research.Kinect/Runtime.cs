// Stand-in for the Kinect for Windows SDK beta and its sensor: no device is opened. Initialize reads
// the recording named by the environment variable KINECT_RECORDING and plays it back about 30 times
// a second, each frame as a blank 640x480 colour image and the recorded skeletons.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Microsoft.Research.Kinect.Nui {
    public class Runtime {
        public event EventHandler<SkeletonFrameReadyEventArgs> SkeletonFrameReady;
        public event EventHandler<ImageFrameReadyEventArgs> VideoFrameReady;

        public ImageStream VideoStream { get; private set; }
        public ImageStream DepthStream { get; private set; }
        public SkeletonEngine SkeletonEngine { get; private set; }
        public Camera NuiCamera { get; private set; }

        private List<SkeletonData[]> frames;
        private SynchronizationContext context;
        private Thread playback;
        private volatile bool playing;

        public Runtime() {
            this.VideoStream = new ImageStream();
            this.DepthStream = new ImageStream();
            this.SkeletonEngine = new SkeletonEngine();
            this.NuiCamera = new Camera();
        }

        public void Initialize(RuntimeOptions options) {
            string path = Environment.GetEnvironmentVariable("KINECT_RECORDING");
            if (path == null || !File.Exists(path)) {
                throw new InvalidOperationException("No sensor: KINECT_RECORDING names no recording");
            }
            this.frames = new List<SkeletonData[]>();
            foreach (string line in File.ReadAllLines(path)) {
                this.frames.Add(parseFrame(line));
            }
            this.context = SynchronizationContext.Current;
            this.playing = true;
            this.playback = new Thread(this.play);
            this.playback.IsBackground = true;
            this.playback.Start();
        }

        public void Uninitialize() {
            if (this.playback == null) {
                return;
            }
            this.playing = false;
            this.playback.Join();
            this.playback = null;
        }

        private void play() {
            PlanarImage blank = new PlanarImage(640, 480, 4);
            // A real sensor sends live frames. This loop instead plays the recorded lines in order
            // and starts again at the first after the last, until Uninitialize clears playing.
            for (int i = 0; this.playing; i = (i + 1) % this.frames.Count) {
                this.raise(this.VideoFrameReady, new ImageFrameReadyEventArgs(new ImageFrame(blank)));
                this.raise(this.SkeletonFrameReady, new SkeletonFrameReadyEventArgs(new SkeletonFrame(this.frames[i])));
                Thread.Sleep(33);
            }
        }

        private void raise<T>(EventHandler<T> handler, T args) where T : EventArgs {
            if (handler == null) {
                return;
            }
            if (this.context == null) {
                handler(this, args);
            }
            else {
                this.context.Post(delegate { handler(this, args); }, null);
            }
        }

        // A frame: skeletons separated by ';', each its user index and X Y Z of the 20 joints in JointID order.
        private static SkeletonData[] parseFrame(string line) {
            List<SkeletonData> skeletons = new List<SkeletonData>();
            foreach (string part in line.Split(';')) {
                string[] numbers = part.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (numbers.Length == 0) {
                    continue;
                }
                Joint[] joints = new Joint[20];
                for (int j = 0; j < joints.Length; j++) {
                    joints[j].ID = (JointID)j;
                    joints[j].Position = new Vector(parseNumber(numbers[1 + j * 3]), parseNumber(numbers[2 + j * 3]), parseNumber(numbers[3 + j * 3]));
                }
                skeletons.Add(new SkeletonData(int.Parse(numbers[0], CultureInfo.InvariantCulture), new JointsCollection(joints)));
            }
            return skeletons.ToArray();
        }

        private static float parseNumber(string number) {
            return float.Parse(number, CultureInfo.InvariantCulture);
        }
    }

    public class ImageStream {
        // The playback has no stream to open: its colour frames are always 640x480 Bgr32.
        public void Open(ImageStreamType streamType, int poolSize, ImageResolution resolution, ImageType image) {
        }
    }

    public class SkeletonEngine {
        private const float DepthFocalLength = 285.63f;

        // Pinhole projection to the 320x240 depth image, as fractions 0..1 of its width and height.
        public void SkeletonToDepthImage(Vector position, out float depthX, out float depthY) {
            depthX = 0.5f + position.X * DepthFocalLength / (320 * position.Z);
            depthY = 0.5f - position.Y * DepthFocalLength / (240 * position.Z);
        }
    }

    public class Camera {
        /// <summary>
        /// This stub only doubles the depth pixel for 640x480 colour, or keeps it for other
        /// resolutions. It ignores depthValue and viewArea, unlike the SDK, which uses the depth to
        /// allow for the offset between the depth and colour cameras. For example, depth pixel
        /// (202, 205) maps to colour (404, 410).
        /// </summary>
        public void GetColorPixelCoordinatesFromDepthPixel(ImageResolution colorResolution, ImageViewArea viewArea, int depthX, int depthY, short depthValue, out int colorX, out int colorY) {
            int scale = colorResolution == ImageResolution.Resolution640x480 ? 2 : 1;
            colorX = depthX * scale;
            colorY = depthY * scale;
        }
    }
}
