/*
 * Turns a tracked skeleton into 57 floats, which are 19 bone segments times 3 components. Each
 * triple is the unit direction from a parent joint to its child joint. The segments run in a fixed
 * order: spine to head, the left arm, the right arm, the left leg, then the right leg. Any reader
 * of the array relies on that order.
 */
using System;
using Microsoft.Research.Kinect.Nui;

namespace KinectCS {
    public class PlayerPose {
        /// <summary>
        /// Each parseSegment call fills a fixed slice of ret, so segment k sits at indices 3k to
        /// 3k+2. For example, ShoulderLeft to ElbowLeft is k=4, at indices 12 to 14.
        /// </summary>
        public static float[] parse(SkeletonData skeleton) {
            float[] ret = new float[57];
            parseSegment(skeleton, JointID.HipCenter, JointID.Spine, out ret[0], out ret[1], out ret[2]);
            parseSegment(skeleton, JointID.Spine, JointID.ShoulderCenter, out ret[3], out ret[4], out ret[5]);
            parseSegment(skeleton, JointID.ShoulderCenter, JointID.Head, out ret[6], out ret[7], out ret[8]);
            parseSegment(skeleton, JointID.ShoulderCenter, JointID.ShoulderLeft, out ret[9], out ret[10], out ret[11]);
            parseSegment(skeleton, JointID.ShoulderLeft, JointID.ElbowLeft, out ret[12], out ret[13], out ret[14]);
            parseSegment(skeleton, JointID.ElbowLeft, JointID.WristLeft, out ret[15], out ret[16], out ret[17]);
            parseSegment(skeleton, JointID.WristLeft, JointID.HandLeft, out ret[18], out ret[19], out ret[20]);
            parseSegment(skeleton, JointID.ShoulderCenter, JointID.ShoulderRight, out ret[21], out ret[22], out ret[23]);
            parseSegment(skeleton, JointID.ShoulderRight, JointID.ElbowRight, out ret[24], out ret[25], out ret[26]);
            parseSegment(skeleton, JointID.ElbowRight, JointID.WristRight, out ret[27], out ret[28], out ret[29]);
            parseSegment(skeleton, JointID.WristRight, JointID.HandRight, out ret[30], out ret[31], out ret[32]);
            parseSegment(skeleton, JointID.HipCenter, JointID.HipLeft, out ret[33], out ret[34], out ret[35]);
            parseSegment(skeleton, JointID.HipLeft, JointID.KneeLeft, out ret[36], out ret[37], out ret[38]);
            parseSegment(skeleton, JointID.KneeLeft, JointID.AnkleLeft, out ret[39], out ret[40], out ret[41]);
            parseSegment(skeleton, JointID.AnkleLeft, JointID.FootLeft, out ret[42], out ret[43], out ret[44]);
            parseSegment(skeleton, JointID.HipCenter, JointID.HipRight, out ret[45], out ret[46], out ret[47]);
            parseSegment(skeleton, JointID.HipRight, JointID.KneeRight, out ret[48], out ret[49], out ret[50]);
            parseSegment(skeleton, JointID.KneeRight, JointID.AnkleRight, out ret[51], out ret[52], out ret[53]);
            parseSegment(skeleton, JointID.AnkleRight, JointID.FootRight, out ret[54], out ret[55], out ret[56]);
            return ret;
        }

        /// <summary>
        /// Subtracts j1 from j2 and scales the result to length 1. For example, j1 at (0,0,0) and
        /// j2 at (0,3,4) give r=5, so the output is (0,0.6,0.8). When both joints coincide, r is 0
        /// and the zero vector is returned as it is, which avoids dividing by zero.
        /// </summary>
        private static void parseSegment(SkeletonData skeleton, JointID id1, JointID id2, out float x, out float y, out float z) {
            Joint j1 = skeleton.Joints[id1];
            Joint j2 = skeleton.Joints[id2];
            x = j2.Position.X - j1.Position.X;
            y = j2.Position.Y - j1.Position.Y;
            z = j2.Position.Z - j1.Position.Z;
            float r = (float)Math.Sqrt(x * x + y * y + z * z);
            if (r > 0) {
                x = x / r;
                y = y / r;
                z = z / r;
            }
        }
    }
}
