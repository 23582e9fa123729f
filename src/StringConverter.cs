/*
 * Builds the text lines sent to network clients. ConvertString writes one user header line and
 * then one line for each joint enabled in the flags. GetProtocol writes a matching header that
 * names each field in the same shape. Both methods check the flags in the same joint order, so a
 * client can read every data line by position against the protocol lines. Adding, removing or
 * reordering a joint in one method without the other breaks that match.
 */
using Microsoft.Research.Kinect.Nui;
using System.Windows;

namespace KinectCS {
    public class StringConverter {
        /// <summary>
        /// points holds the screen positions for this skeleton, indexed by JointID. Each enabled
        /// joint adds its 3D position and its 2D point. With no flags set, only the User line is
        /// returned.
        /// </summary>
        public static string ConvertString(SkeletonData skeleton, Point[] points, MainWindow.JointFlag flag) {
            JointsCollection js = skeleton.Joints;
            // UserIndex is written as a plain decimal integer, such as "<User> 1".
            string data = string.Format("<User> {0:d}\n", skeleton.UserIndex);

            if (flag.isHeadEnable) {
                data += Joint2String(js, points, JointID.Head);
            }
            if (flag.isShoulderCEnable) {
                data += Joint2String(js, points, JointID.ShoulderCenter);
            }
            if (flag.isShoulderLEnable) {
                data += Joint2String(js, points, JointID.ShoulderLeft);
            }
            if (flag.isShoulderREnable) {
                data += Joint2String(js, points, JointID.ShoulderRight);
            }
            if (flag.isElbowLEnable) {
                data += Joint2String(js, points, JointID.ElbowLeft);
            }
            if (flag.isElbowREnable) {
                data += Joint2String(js, points, JointID.ElbowRight);
            }
            if (flag.isWristLEnable) {
                data += Joint2String(js, points, JointID.WristLeft);
            }
            if (flag.isWristREnable) {
                data += Joint2String(js, points, JointID.WristRight);
            }
            if (flag.isHandLEnable) {
                data += Joint2String(js, points, JointID.HandLeft);
            }
            if (flag.isHandREnable) {
                data += Joint2String(js, points, JointID.HandRight);
            }
            if (flag.isSpineEnable) {
                data += Joint2String(js, points, JointID.Spine);
            }
            if (flag.isHipCEnable) {
                data += Joint2String(js, points, JointID.HipCenter);
            }
            if (flag.isHipLEnable) {
                data += Joint2String(js, points, JointID.HipLeft);
            }
            if (flag.isHipREnable) {
                data += Joint2String(js, points, JointID.HipRight);
            }
            if (flag.isKneeLEnable) {
                data += Joint2String(js, points, JointID.KneeLeft);
            }
            if (flag.isKneeREnable) {
                data += Joint2String(js, points, JointID.KneeRight);
            }
            if (flag.isAnkleLEnable) {
                data += Joint2String(js, points, JointID.AnkleLeft);
            }
            if (flag.isAnkleREnable) {
                data += Joint2String(js, points, JointID.AnkleRight);
            }
            if (flag.isFootLEnable) {
                data += Joint2String(js, points, JointID.FootLeft);
            }
            if (flag.isFootREnable) {
                data += Joint2String(js, points, JointID.FootRight);
            }
            return data;
        }

        private static string Joint2String(JointsCollection joints, Point[] points, JointID id) {
            Joint j = joints[id];
            // The point is looked up by the joint's numeric ID, so points must have an entry at
            // every ID that is enabled.
            Point p = points[(int)id];

            // The :f format uses the current culture. Under en-US, position (0.1234, -0.5, 2) with
            // point (320.7, 240.2) yields "<Head> 0.12 -0.50 2.00 320 240". The int casts truncate
            // the screen coordinates toward zero.
            string data = string.Format("<{0:s}> {1:f} {2:f} {3:f} {4:d} {5:d}\n",
                j.ID.ToString(),
                j.Position.X,
                j.Position.Y,
                j.Position.Z,
                (int)p.X,
                (int)p.Y);

            return data;
        }

        /// <summary>
        /// Describes the layout of ConvertString's output. The names passed in match the JointID
        /// names that Joint2String prints, and the joints follow the same order and flags.
        /// </summary>
        public static string GetProtocol(MainWindow.JointFlag flag) {
            string data = "<User> id\n";

            if (flag.isHeadEnable) {
                data += getJointProtocol("Head");
            }
            if (flag.isShoulderCEnable) {
                data += getJointProtocol("ShoulderCenter");
            }
            if (flag.isShoulderLEnable) {
                data += getJointProtocol("ShoulderLeft");
            }
            if (flag.isShoulderREnable) {
                data += getJointProtocol("ShoulderRight");
            }
            if (flag.isElbowLEnable) {
                data += getJointProtocol("ElbowLeft");
            }
            if (flag.isElbowREnable) {
                data += getJointProtocol("ElbowRight");
            }
            if (flag.isWristLEnable) {
                data += getJointProtocol("WristLeft");
            }
            if (flag.isWristREnable) {
                data += getJointProtocol("WristRight");
            }
            if (flag.isHandLEnable) {
                data += getJointProtocol("HandLeft");
            }
            if (flag.isHandREnable) {
                data += getJointProtocol("HandRight");
            }
            if (flag.isSpineEnable) {
                data += getJointProtocol("Spine");
            }
            if (flag.isHipCEnable) {
                data += getJointProtocol("HipCenter");
            }
            if (flag.isHipLEnable) {
                data += getJointProtocol("HipLeft");
            }
            if (flag.isHipREnable) {
                data += getJointProtocol("HipRight");
            }
            if (flag.isKneeLEnable) {
                data += getJointProtocol("KneeLeft");
            }
            if (flag.isKneeREnable) {
                data += getJointProtocol("KneeRight");
            }
            if (flag.isAnkleLEnable) {
                data += getJointProtocol("AnkleLeft");
            }
            if (flag.isAnkleREnable) {
                data += getJointProtocol("AnkleRight");
            }
            if (flag.isFootLEnable) {
                data += getJointProtocol("FootLeft");
            }
            if (flag.isFootREnable) {
                data += getJointProtocol("FootRight");
            }
            return data;
        }

        private static string getJointProtocol(string name) {
            // Every joint line has five fields: the 3D position x, y and z, then the screen
            // coordinates sx and sy.
            return string.Format("<{0:s}> x y z sx sy\n", name);
        }
    }
}
