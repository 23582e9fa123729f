/*
 * Drives a WPF window that shows the Kinect color feed, draws every tracked skeleton over it and,
 * while a server is running, sends the skeletons as text frames through DataServer. Loading fills
 * in the address and protocol fields and subscribes to the shared KinectWrapper's frame events.
 * Each video frame replaces the camera image, and each skeleton frame clears and redraws the
 * overlay and sends one message. The active_joints flags, changed by the joint checkboxes, choose
 * which joint dots are drawn and are passed to StringConverter for packing and for the protocol
 * text. The server field is null whenever streaming is stopped.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Research.Kinect.Nui;
using System.Net;
using System.Net.Sockets;
namespace KinectCS
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Null while streaming is stopped; sendString checks it, so skeleton frames are then drawn
        /// but not sent.
        /// </summary>
        DataServer server;
        KinectWrapper kinect;

        /// <summary>
        /// One flag per tracked joint, set from the matching checkbox; the constructor sets all
        /// twenty to the same value.
        /// </summary>
        public struct JointFlag {
            public bool isHeadEnable;
            public bool isShoulderCEnable;
            public bool isShoulderLEnable;
            public bool isShoulderREnable;
            public bool isElbowLEnable;
            public bool isElbowREnable;
            public bool isWristLEnable;
            public bool isWristREnable;
            public bool isHandLEnable;
            public bool isHandREnable;
            public bool isSpineEnable;
            public bool isHipCEnable;
            public bool isHipLEnable;
            public bool isHipREnable;
            public bool isKneeLEnable;
            public bool isKneeREnable;
            public bool isAnkleLEnable;
            public bool isAnkleREnable;
            public bool isFootLEnable;
            public bool isFootREnable;
            public JointFlag(bool flag) {
                this.isHeadEnable = flag;
                this.isShoulderCEnable = flag;
                this.isShoulderLEnable = flag;
                this.isShoulderREnable = flag;
                this.isElbowLEnable = flag;
                this.isElbowREnable = flag;
                this.isWristLEnable = flag;
                this.isWristREnable = flag;
                this.isHandLEnable = flag;
                this.isHandREnable = flag;
                this.isSpineEnable = flag;
                this.isHipCEnable = flag;
                this.isHipLEnable = flag;
                this.isHipREnable = flag;
                this.isKneeLEnable = flag;
                this.isKneeREnable = flag;
                this.isAnkleLEnable = flag;
                this.isAnkleREnable = flag;
                this.isFootLEnable = flag;
                this.isFootREnable = flag;
            }
        }
        /// <summary>
        /// Starts all false, so no joint dots are drawn until a checkbox is ticked; the segment
        /// lines are drawn regardless.
        /// </summary>
        JointFlag active_joints = new JointFlag(false);
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The address field is made read-only because it only displays the address DataServer
        /// reports.
        /// </summary>
        private void onWindowLoaded(object sender, RoutedEventArgs e) {
            this.ServerAddress.Text = this.getIPAddress();
            this.ServerAddress.IsReadOnly = true;
            this.Protocol.Text = this.getProtocol();
            this.server = null;

            this.initKinect();
        }

        /// <summary>
        /// Startup returns the shared wrapper, creating it on the first call; the handlers then run
        /// for every color and skeleton frame it raises.
        /// </summary>
        private void initKinect() {
            this.kinect = KinectWrapper.Startup();
            this.kinect.SkeletonReady += new EventHandler<SkeletonFrameReadyEventArgs>(onSkeletonReady);
            this.kinect.VideoReady += new EventHandler<ImageFrameReadyEventArgs>(onVideoReady);
        }
        private void shutdownKinect() {
            this.kinect.shutdown();
        }

        /// <summary>
        /// Stops a running server before releasing the Kinect, then Environment.Exit ends the whole
        /// process rather than only this window.
        /// </summary>
        private void onWindowClosed(object sender, EventArgs e) {
            if (this.server != null) {
                this.server.shutdown();
            }
            this.shutdownKinect();
            Environment.Exit(0);
        }

        /// <summary>
        /// Wraps the raw frame bytes as a Bgr32 bitmap; the stride is one row's bytes, e.g. 640
        /// pixels at 4 bytes per pixel gives 2560.
        /// </summary>
        private void onVideoReady(object sender, ImageFrameReadyEventArgs e) {
            PlanarImage image = e.ImageFrame.Image;
            this.CameraView.Source = BitmapSource.Create(image.Width, image.Height,
                96, 96,
                PixelFormats.Bgr32,
                null,
                image.Bits,
                image.Width * image.BytesPerPixel
            );
        }

        /// <summary>
        /// Redraws the overlay from scratch and sends one message per frame: "&lt;Begin&gt; N\n",
        /// then the packed text of each tracked skeleton, then "&lt;End&gt;\n". N counts only
        /// tracked skeletons, so with none tracked the message is just the two framing lines with N
        /// = 0.
        /// </summary>
        private void onSkeletonReady(object sender, SkeletonFrameReadyEventArgs e) {
            SkeletonFrame frame = e.SkeletonFrame;

            // Six colors, rebuilt on every frame.
            Brush[] brushes = new Brush[6];
            brushes[0] = new SolidColorBrush(Color.FromRgb(255, 0, 0));
            brushes[1] = new SolidColorBrush(Color.FromRgb(0, 255, 0));
            brushes[2] = new SolidColorBrush(Color.FromRgb(64, 255, 255));
            brushes[3] = new SolidColorBrush(Color.FromRgb(255, 255, 64));
            brushes[4] = new SolidColorBrush(Color.FromRgb(255, 64, 255));
            brushes[5] = new SolidColorBrush(Color.FromRgb(128, 128, 255));

            // Cleared before the loop so lines and dots from the previous frame do not remain.
            this.CameraOverlay.Children.Clear();
            string protocol_msg = "";
            int detected_skeleton_cnt = 0;
            // Counts every slot, tracked or not, so the brush follows slot position: a skeleton in
            // slot 1 always gets brushes[1], the green one, whichever others are tracked.
            int skeleton_number = 0;
            foreach (SkeletonData skeleton in frame.Skeletons) {
                if (SkeletonTrackingState.Tracked == skeleton.TrackingState) {
                    Point[] points = this.getDisplayPositions(skeleton);
                    this.drawSkeleton(points, brushes[skeleton_number % brushes.Length]);
                    protocol_msg += this.packSkeleton(skeleton, points);

                    detected_skeleton_cnt++;
                }
                skeleton_number++;
            }
            // {0:d} writes the count as a plain decimal, e.g. 2 gives "<Begin> 2\n".
            string sending_msg = String.Format("<Begin> {0:d}\n", detected_skeleton_cnt);
            sending_msg += protocol_msg;
            sending_msg += "<End>\n";

            this.sendString(sending_msg);
        }

        /// <summary>
        /// Joins the listed joints, in the given order, into one 5-pixel polyline; joints is
        /// indexed by JointID value, so it must hold positions in JointID order.
        /// </summary>
        private Polyline getBodySegment(Point[] joints, Brush brush, params JointID[] ids) {
            PointCollection points = new PointCollection(ids.Length);
            for (int i = 0; i < ids.Length; ++i) {
                points.Add(joints[(int)ids[i]]);
            }
            Polyline polyline = new Polyline();
            polyline.Points = points;
            polyline.Stroke = brush;
            polyline.StrokeThickness = 5;

            return polyline;
        }
        private Point[] getDisplayPositions(SkeletonData skeleton) {
            return this.kinect.getDisplayPositions(skeleton);
        }
        private void drawSkeleton(Point[] joints, Brush brush) {
            this.drawSegments(joints, brush);
            this.drawJoints(joints, brush);
        }
        /// <summary>
        /// Five polylines: hip centre up to head, each arm from shoulder centre to hand, and each
        /// leg from hip centre to foot. They are always drawn, unlike joint dots.
        /// </summary>
        private void drawSegments(Point[] joints, Brush brush) {
            this.CameraOverlay.Children.Add(getBodySegment(joints, brush, JointID.HipCenter, JointID.Spine, JointID.ShoulderCenter, JointID.Head));
            this.CameraOverlay.Children.Add(getBodySegment(joints, brush, JointID.ShoulderCenter, JointID.ShoulderLeft, JointID.ElbowLeft, JointID.WristLeft, JointID.HandLeft));
            this.CameraOverlay.Children.Add(getBodySegment(joints, brush, JointID.ShoulderCenter, JointID.ShoulderRight, JointID.ElbowRight, JointID.WristRight, JointID.HandRight));
            this.CameraOverlay.Children.Add(getBodySegment(joints, brush, JointID.HipCenter, JointID.HipLeft, JointID.KneeLeft, JointID.AnkleLeft, JointID.FootLeft));
            this.CameraOverlay.Children.Add(getBodySegment(joints, brush, JointID.HipCenter, JointID.HipRight, JointID.KneeRight, JointID.AnkleRight, JointID.FootRight));
        }


        /// <summary>
        /// Each dot is drawn only when its flag in active_joints is set.
        /// </summary>
        private void drawJoints(Point[] joints, Brush brush) {
            
            if(this.active_joints.isHeadEnable) this.drawJoint(joints[(int)JointID.Head], brush);
            if(this.active_joints.isShoulderCEnable) this.drawJoint(joints[(int)JointID.ShoulderCenter], brush);
            if(this.active_joints.isShoulderLEnable) this.drawJoint(joints[(int)JointID.ShoulderLeft], brush);
            if(this.active_joints.isShoulderREnable) this.drawJoint(joints[(int)JointID.ShoulderRight], brush);
            if(this.active_joints.isElbowLEnable) this.drawJoint(joints[(int)JointID.ElbowLeft], brush);
            if(this.active_joints.isElbowREnable) this.drawJoint(joints[(int)JointID.ElbowRight], brush);
            if(this.active_joints.isWristLEnable) this.drawJoint(joints[(int)JointID.WristLeft], brush);
            if(this.active_joints.isWristREnable) this.drawJoint(joints[(int)JointID.WristRight], brush);
            if(this.active_joints.isHandLEnable) this.drawJoint(joints[(int)JointID.HandLeft], brush);
            if(this.active_joints.isHandREnable) this.drawJoint(joints[(int)JointID.HandRight], brush);
            if(this.active_joints.isSpineEnable) this.drawJoint(joints[(int)JointID.Spine], brush);
            if(this.active_joints.isHipCEnable) this.drawJoint(joints[(int)JointID.HipCenter], brush);
            if(this.active_joints.isHipLEnable) this.drawJoint(joints[(int)JointID.HipLeft], brush);
            if(this.active_joints.isHipREnable) this.drawJoint(joints[(int)JointID.HipRight], brush);
            if(this.active_joints.isKneeLEnable) this.drawJoint(joints[(int)JointID.KneeLeft], brush);
            if(this.active_joints.isKneeREnable) this.drawJoint(joints[(int)JointID.KneeRight], brush);
            if(this.active_joints.isAnkleLEnable) this.drawJoint(joints[(int)JointID.AnkleLeft], brush);
            if(this.active_joints.isAnkleREnable) this.drawJoint(joints[(int)JointID.AnkleRight], brush);
            if(this.active_joints.isFootLEnable) this.drawJoint(joints[(int)JointID.FootLeft], brush);
            if(this.active_joints.isFootREnable) this.drawJoint(joints[(int)JointID.FootRight], brush);
        }
        /// <summary>
        /// A 16x16 circle centered on p: its left and top are moved back by half its size, 8
        /// pixels.
        /// </summary>
        private void drawJoint(Point p, Brush brush) {
            Ellipse dot = new Ellipse();
            dot.Width = 16;
            dot.Height = 16;
            dot.Stroke = brush;
            dot.StrokeThickness = 5;
            Canvas.SetLeft(dot, p.X - 8);
            Canvas.SetTop(dot, p.Y - 8);
            this.CameraOverlay.Children.Add(dot);
        }
        /// <summary>
        /// Silently drops data when no server has been started.
        /// </summary>
        private void sendString(string data) {
            if (this.server != null) {
                this.server.sendData(data);
            }
        }

        /// <summary>
        /// The current joint flags go along so StringConverter can pack the selected joints.
        /// </summary>
        private string packSkeleton(SkeletonData skeleton, Point[] points) {
            return StringConverter.ConvertString(skeleton, points, this.active_joints);
        }

        /// <summary>
        /// Starts the server on the entered port or stops the running one. If the port text does
        /// not parse as an integer, the handler returns with nothing changed. Otherwise the port
        /// box stays locked while the server runs and is unlocked after shutdown.
        /// </summary>
        private void onServerToggled(object sender, RoutedEventArgs e) {
            if (this.server == null) {
                int port;
                try {
                    port = int.Parse(this.ServerPort.Text);
                } catch(Exception) {
                    return;
                }
                this.ServerPort.IsEnabled = false;
                this.ServerButton.Content = "Stop";
                this.server = DataServer.Startup(port);
                
            }
            else {
                this.server.shutdown();
                this.server = null;
                this.ServerPort.IsEnabled = true;
                this.ServerButton.Content = "Start";
            }
        }

        private float[] getPlayerPose(SkeletonData skeleton) {
            return PlayerPose.parse(skeleton);
        }

        /// <summary>
        /// Shows the address returned by DataServer.GetIPAddress as text.
        /// </summary>
        private string getIPAddress() {
            IPAddress ip_address = DataServer.GetIPAddress();
            return ip_address.ToString();
        }

        /// <summary>
        /// Only the flag of the checkbox that raised the event changes; the protocol text is then
        /// rebuilt so it matches the new selection.
        /// </summary>
        private void onJointToggled(object sender, RoutedEventArgs e) {
            if (sender == this.Head) { this.active_joints.isHeadEnable = this.Head.IsChecked.Value; }
            if (sender == this.ShoulderC) { this.active_joints.isShoulderCEnable = this.ShoulderC.IsChecked.Value; }
            if (sender == this.ShoulderL) { this.active_joints.isShoulderLEnable = this.ShoulderL.IsChecked.Value; }
            if (sender == this.ShoulderR) { this.active_joints.isShoulderREnable = this.ShoulderR.IsChecked.Value; }
            if (sender == this.ElbowL) { this.active_joints.isElbowLEnable = this.ElbowL.IsChecked.Value; }
            if (sender == this.ElbowR) { this.active_joints.isElbowREnable = this.ElbowR.IsChecked.Value; }
            if (sender == this.WristL) { this.active_joints.isWristLEnable = this.WristL.IsChecked.Value; }
            if (sender == this.WristR) { this.active_joints.isWristREnable = this.WristR.IsChecked.Value; }
            if (sender == this.HandL) { this.active_joints.isHandLEnable = this.HandL.IsChecked.Value; }
            if (sender == this.HandR) { this.active_joints.isHandREnable = this.HandR.IsChecked.Value; }
            if (sender == this.Spine) { this.active_joints.isSpineEnable = this.Spine.IsChecked.Value; }
            if (sender == this.HipC) { this.active_joints.isHipCEnable = this.HipC.IsChecked.Value; }
            if (sender == this.HipL) { this.active_joints.isHipLEnable = this.HipL.IsChecked.Value; }
            if (sender == this.HipR) { this.active_joints.isHipREnable = this.HipR.IsChecked.Value; }
            if (sender == this.KneeL) { this.active_joints.isKneeLEnable = this.KneeL.IsChecked.Value; }
            if (sender == this.KneeR) { this.active_joints.isKneeREnable = this.KneeR.IsChecked.Value; }
            if (sender == this.AnkleL) { this.active_joints.isAnkleLEnable = this.AnkleL.IsChecked.Value; }
            if (sender == this.AnkleR) { this.active_joints.isAnkleREnable = this.AnkleR.IsChecked.Value; }
            if (sender == this.FootL) { this.active_joints.isFootLEnable = this.FootL.IsChecked.Value; }
            if (sender == this.FootR) { this.active_joints.isFootREnable = this.FootR.IsChecked.Value; }

            if (this.Protocol != null) {
                this.Protocol.Text = this.getProtocol();
            }
        }

        /// <summary>
        /// Describes the message layout with the same framing as onSkeletonReady, using the literal
        /// placeholder numusers where the sent message holds the tracked skeleton count.
        /// </summary>
        private string getProtocol() {
            string protocol;
            protocol = "<Begin> numusers\n";
            protocol += StringConverter.GetProtocol(this.active_joints);
            protocol += "<End>\n";
            return protocol;
        }
    }
}
