using System;

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// This class collects the data relevant to the Supervision status of a certain Drive Module.
    /// </summary>
    public class SupervisionStatus
    {
        /// <summary>
        /// Collects information about the last safety violation occured in the selccted Drive Onit.
        /// </summary>
        private LastViolation _lastSafetyViolation;
        /// <summary>
        /// Gets or sets information about the last safety violation occured in the selccted Drive Onit.
        /// </summary>
        public LastViolation LastSafetyViolation
        {
            get { return _lastSafetyViolation; }
            set { _lastSafetyViolation = value; }
        }

        /// <summary>
        /// Identifies the Tool used when violations were occurred.
        /// </summary>
        private short _toolId;
        /// <summary>
        /// Gets the Tool Id used when the last violation was occurred.
        /// </summary>
        public short ToolId
        {
            get { return _toolId; }
            private set { _toolId = value; }
        }

        /// <summary>
        /// The axes positions when the last violation occurred.
        /// </summary>
        private double[] _axesPositions;
        /// <summary>
        /// Gets the latest measured axis position of all axes at the moment of the last violation.
        /// <para>[mm] for linear axes and [radian] for revolute axes</para>
        /// </summary>
        public double[] AxesPositions
        {
            get { return _axesPositions; }
            private set { _axesPositions = value; }
        }

        /// <summary>
        /// The axes speeds when the last violation occurred.
        /// </summary>
        private double[] _axesSpeeds;
        /// <summary>
        /// Gets the latest measured axis speed of all axes at the moment of the last violation.
        /// <para>[mm/s] for linear axes and [radian/s] for revolute axes</para>
        /// </summary>
        public double[] AxesSpeeds
        {
            get { return _axesSpeeds; }
            private set { _axesSpeeds = value; }
        }

        /// <summary>
        /// The TCP position when the last violation occurred.
        /// </summary>
        private double[] _tcp;
        /// <summary>
        /// Gets the last measured velocity of the TCP of the tool at the moment of the last violation.
        /// <para>[m/s]</para>
        /// </summary>
        public double[] Tcp
        {
            get { return _tcp; }
            private set { _tcp = value; }
        }

        /// <summary>
        /// The position of the tool flange when the last violation occurred.
        /// </summary>
        private double[] _flangePosition;
        /// <summary>
        /// Gets the latest position of the flange of the tool at the moment of the last violation.
        /// <para>[m]</para>
        /// </summary>
        public double[] FlangePosition
        {
            get { return _flangePosition; }
            private set { _flangePosition = value; }
        }

        /// <summary>
        /// The orientation of the tool flange when the last violation occurred.
        /// </summary>
        private double[] _flangeOrientation;
        /// <summary>
        /// Gets the latest orientation of the flange of the tool at the moment of the last violation.
        /// The value is represented by the 9 elements of the 3x3 rotation matrix, concatenaded row by row.
        /// </summary>
        public double[] FlangeOrientation
        {
            get { return _flangeOrientation; }
            private set { _flangeOrientation = value; }
        }

        /// <summary>
        /// The violation status of the upper arm when the last violation occurred.
        /// </summary>
        private bool[] _upperArmInViolationStatus;
        /// <summary>
        /// Gets violation status of the upper arm at the moment of the last violation.
        /// </summary>
        public bool[] UpperArmInViolationStatus
        {
            get { return _upperArmInViolationStatus; }
            private set { _upperArmInViolationStatus = value; }
        }

        /// <summary>
        /// The violation status of the tool position when the last violation occurred.
        /// </summary>
        private bool[] _toolPositionViolationStatus;
        /// <summary>
        /// Gets the status of all violations involving the tool position at the moment of the last violation. Each value tells whether the corresponding tool position supervision is violated.
        /// </summary>
        public bool[] ToolPositionViolationStatus
        {
            get { return _toolPositionViolationStatus; }
            private set { _toolPositionViolationStatus = value; }
        }

        /// <summary>
        /// The activation status of tool position supervisions when the last violation occurred.
        /// </summary>
        private bool[] _toolPositionActiveStatus;
        /// <summary>
        /// Gets the activation status of tool position supervisions at the moment of the last violation. Each value tells whether the corresponding tool position supervision is active.
        /// </summary>
        public bool[] ToolPositionActiveStatus
        {
            get { return _toolPositionActiveStatus; }
            private set { _toolPositionActiveStatus = value; }
        }

        /// <summary>
        /// The violation status of the tool speed when the last violation occurred.
        /// </summary>
        private bool[] _toolSpeedViolationStatus;
        /// <summary>
        /// Gets the status of all violations involving the tool speed at the moment of the last violation. Each value tells whether the corresponding tool speed supervision is violated.
        /// </summary>
        public bool[] ToolSpeedViolationStatus
        {
            get { return _toolSpeedViolationStatus; }
            private set { _toolSpeedViolationStatus = value; }
        }

        /// <summary>
        /// The activation status of tool speed supervisions when the last violation occurred.
        /// </summary>
        private bool[] _toolSpeedActiveStatus;
        /// <summary>
        /// Gets the activation status of tool speed supervisions at the moment of the last violation. Each value tells whether the corresponding tool speed supervision is active.
        /// </summary>
        public bool[] ToolSpeedActiveStatus
        {
            get { return _toolSpeedActiveStatus; }
            private set { _toolSpeedActiveStatus = value; }
        }

        /// <summary>
        /// The violation status of the axis range at the moment when the last violation occurred.
        /// </summary>
        private bool[] _axisRangeViolationStatus;
        /// <summary>
        /// Gets the status of all violations involving the axis range at the moment of the last violation. Each value tells whether the corresponding axis range supervision is violated.
        /// </summary>
        public bool[] AxisRangeViolationStatus
        {
            get { return _axisRangeViolationStatus; }
            private set { _axisRangeViolationStatus = value; }
        }

        /// <summary>
        /// The axis range activation status when the last violation occurred.
        /// </summary>
        private bool[] _axisRangeActiveStatus;
        /// <summary>
        /// Gets the activation status of axis range supervisions at the moment of the last violation. Each value tells whether the corresponding axis range supervision is active.
        /// </summary>
        public bool[] AxisRangeActiveStatus
        {
            get { return _axisRangeActiveStatus; }
            private set { _axisRangeActiveStatus = value; }
        }

        /// <summary>
        /// Tells whether the drive is in synchronized status.
        /// </summary>
        private bool _isSynchronized;
        /// <summary>
        /// Gets the Synchronization status of the Drive Module.
        /// <para>True, if the axis is synchronized</para>
        /// </summary>
        public bool IsSynchronized
        {
            get { return _isSynchronized; }
            private set { _isSynchronized = value; }
        }

        /// <summary>
        /// The Drive Module instance Id of the selected Drive Module.
        /// </summary>
        private int _driveModuleId;
        /// <summary>
        /// Gets the Drive Module instance identifier of the Drive Module.
        /// </summary>
        public int DriveModuleId
        {
            get { return _driveModuleId; }
            private set { _driveModuleId = value; }
        }

        /// <summary>
        /// Creates a complete SupervisionStatus with all field that represent the status of a supervision at the moment of a violation.
        /// </summary>
        /// <param name="driveModuleId">Current drive module instance id</param>
        /// <param name="isSynchronized">Tells whether the Axes are synchronized.</param>
        /// <param name="violationNumber">Tells what is the number of violations.</param>
        /// <param name="toolId">Identifies the Tool used when violations were occurred.</param>
        /// <param name="upperArmInViolationStatus">The status of the upper arm when the last violation occurred.</param>
        /// <param name="toolPositionViolationStatus">The violation status of the tool position when the last violation occurred.</param>
        /// <param name="toolPositionActiveStatus">The activation status of tool position supervisions when the last violation occurred.</param>
        /// <param name="toolSpeedViolationStatus">The violation status of the tool speed when the last violation occurred.</param>
        /// <param name="toolSpeedActiveStatus">The activation status of tool speed supervisions when the last violation occurred.</param>
        /// <param name="axisRangeViolationStatus">The violation status of the axis range at the moment when the last violation occurred.</param>
        /// <param name="axisRangeActiveStatus">The axis range activation status when the last violation occurred.</param>
        /// <param name="lastViolationType">Gets the type of the last violation.</param>
        /// <param name="lastViolatedSupervisionId">Gets the Id of the last type of the last violation expressed as an integer code.</param>
        /// <param name="violatingSsvId">Gets the Speed Supervision (SS) Ids of the last safety violation.</param>
        /// <param name="axesPositions">The axes positions when the last violation occurred.</param>
        /// <param name="axesSpeeds">The axes speeds when the last violation occurred.</param>
        /// <param name="tcp">The TCP values when the last violation occurred.</param>
        /// <param name="flangePosition">The flange position when the last violation occurred.</param>
        /// <param name="flangeOrientation">The flange orientation when the last violation occurred.</param>
        public SupervisionStatus(short driveModuleId, bool isSynchronized, int violationNumber, short toolId, bool[] upperArmInViolationStatus,
            bool[] toolPositionViolationStatus, bool[] toolPositionActiveStatus, bool[] toolSpeedViolationStatus, bool[] toolSpeedActiveStatus,
            bool[] axisRangeViolationStatus, bool[] axisRangeActiveStatus, RobScorchViolationType lastViolationType, int lastViolatedSupervisionId,
            bool[] violatingSsvId, double[] axesPositions, double[] axesSpeeds, double[] tcp, double[] flangePosition, double[] flangeOrientation)
        {
            // The arrays are stored as given and not copied, so later changes by the caller show
            // through these properties.
            this.DriveModuleId = driveModuleId;
            this.ToolId = toolId;
            this.AxesPositions = axesPositions;
            this.AxesSpeeds = axesSpeeds;
            this.Tcp = tcp;
            this.FlangePosition = flangePosition;
            this.FlangeOrientation = flangeOrientation;
            this.IsSynchronized = isSynchronized;
            this.UpperArmInViolationStatus = upperArmInViolationStatus;
            this.ToolPositionViolationStatus = toolPositionViolationStatus;
            this.ToolPositionActiveStatus = toolPositionActiveStatus;
            this.ToolSpeedViolationStatus = toolSpeedViolationStatus;
            this.ToolSpeedActiveStatus = toolSpeedActiveStatus;
            this.AxisRangeViolationStatus = axisRangeViolationStatus;
            this.AxisRangeActiveStatus = axisRangeActiveStatus;
            // The drive module id and the violation data are also kept in the nested
            // LastViolation, which maps the controller's violation type to a SupervisionType.
            this.LastSafetyViolation = new LastViolation(driveModuleId, violationNumber, lastViolationType, lastViolatedSupervisionId, violatingSsvId);
        }

        /// <summary>
        /// Creates an empty SupervisionStatus.
        /// </summary>
        public SupervisionStatus()
        {
        }

        /// <summary>
        /// Converts the SupervisionStatus object to a string object.
        /// </summary>
        /// <returns>A string instance.</returns>
        public override string ToString()
        {
            return LastSafetyViolation + "\n" +
                "DriveModuleId: " + this.DriveModuleId.ToString() +
                ",\nIsSynchronized: " + this.IsSynchronized.ToString() +
                ",\nToolId: " + this.ToolId.ToString() +
                ",\nAxesPositions: " + this.ListToString(this.AxesPositions) +
                ",\nAxesSpeeds: " + this.ListToString(this.AxesSpeeds) +
                ",\nTcp: " + this.ListToString(this.Tcp) +
                ",\nFlangePosition: " + this.ListToString(this.FlangePosition) +
                ",\nFlangeOrientation: " + this.ListToString(this.FlangeOrientation) +
                ",\nUpperArmInViolationStatus: " + this.ListToString(this.UpperArmInViolationStatus) +
                ",\nToolPositionViolationStatus: " + this.ListToString(this.ToolPositionViolationStatus) +
                ",\nToolPositionActiveStatus: " + this.ListToString(this.ToolPositionActiveStatus) +
                ",\nToolSpeedViolationStatus: " + this.ListToString(this.ToolSpeedViolationStatus) +
                ",\nToolSpeedActiveStatus: " + this.ListToString(this.ToolSpeedActiveStatus) +
                ",\nAxisRangeViolationStatus: " + this.ListToString(this.AxisRangeViolationStatus) +
                ",\nAxisRangeActiveStatus: " + this.ListToString(this.AxisRangeActiveStatus) + "\n";
        }

        /// <summary>
        /// A null array prints as "[]", and a non-empty one prints as "[ True False ]".
        /// </summary>
        private string ListToString(bool[] list)
        {
            if (list == null)
                return "[]";
            String output = "[ ";
            foreach (bool o in list)
            {
                output += o.ToString();
                output += " ";
            }
            output += "]";

            return output;
        }

        private string ListToString(double[] list)
        {
            if (list == null)
                return "[]";
            String output = "[ ";
            foreach (Double o in list)
            {
                output += o.ToString();
                output += " ";
            }
            output += "]";

            return output;
        }

        /// <summary>
        /// Gets the axes positions of the robot at the moment of the last violation in millimeters or degree.
        /// </summary>
        /// <returns>A double datatype array with the axes positions.</returns>
        /// <exception cref="System.Exception">Is throw in the case when the axes positions array is incomplete or not initialized.</exception>
        public double[] GetAxesPositions()
        {
            // The values are copied one by one and not scaled. The caller gets its own array, and
            // changing it leaves this status unchanged.
            if (this.AxesPositions == null)
                throw new Exception("AxesPositions array not complete.");
            double[] axesPositions = new double[this.AxesPositions.Length];
            for (int i = 0; i < axesPositions.Length; i++)
                axesPositions[i] = this.AxesPositions[i];

            return axesPositions;
        }

        /// <summary>
        /// Gets therobot TCP in millimeters.
        /// </summary>
        /// <returns>A double datatype array with the TCP in x, y, z coordinates.</returns>
        /// <exception cref="System.Exception">Is throw in the case when the TCP array is incomplete or not initialized.</exception>
        public double[] GetTCP()
        {
            if (this.Tcp == null)
                throw new Exception("TCP array not complete.");
            // Each value is multiplied by 1000, so 0.25 becomes 250. A null array throws, while an
            // empty array gives an empty result.
            double[] tcp = new double[this.Tcp.Length];
            for (int i = 0; i < tcp.Length; i++)
                tcp[i] = this.Tcp[i] * 1000;

            return tcp;
        }

        /// <summary>
        /// Gets the flange position of the robot in millimeters.
        /// </summary>
        /// <returns>A double datatype array with the flange position in x, y, z coordinates.</returns>
        /// <exception cref="System.Exception">Is throw in the case when the FlangePosition array is incomplete or not initialized.</exception>
        public double[] GetFlangePosition()
        {
            if (this.FlangePosition == null)
                throw new Exception("FlangePosition array not complete.");
            // Scaled by 1000 in the same way as GetTCP, for example 1.2 becomes 1200.
            double[] pos = new double[this.FlangePosition.Length];
            for (int i = 0; i < pos.Length; i++)
                pos[i] = this.FlangePosition[i] * 1000;

            return pos;
        }

        /// <summary>
        /// Gets the flange orientation of the robot in quaternions.
        /// </summary>
        /// <returns>A double datatype array with the flange orientation (w, x, y, z).</returns>
        /// <exception cref="System.Exception">Is thrown in the case when the orientation matrix is incomplete or not initialized.</exception>
        public double[] GetFlangeOrientation()
        {
            // The matrix must hold exactly 9 values stored row by row, so index 3 is m10 and index
            // 6 is m20.
            if (this.FlangeOrientation == null || this.FlangeOrientation.Length != 9)
                throw new Exception("Orientation Matrix not complete, unable to convert to Quaternion.");
            double m00 = this.FlangeOrientation[0];
            double m01 = this.FlangeOrientation[1];
            double m02 = this.FlangeOrientation[2];
            double m10 = this.FlangeOrientation[3];
            double m11 = this.FlangeOrientation[4];
            double m12 = this.FlangeOrientation[5];
            double m20 = this.FlangeOrientation[6];
            double m21 = this.FlangeOrientation[7];
            double m22 = this.FlangeOrientation[8];

            // algorithm to find quaternion from rotation matrix.. see:
            // http://www.j3d.org/matrix_faq/matrfaq_latest.html#Q55

            double x, y, z, w, term1, term2, term3, term4;

            // Each term is the squared magnitude of one quaternion component (w, x, y, z) derived
            // from the matrix diagonal. For the identity matrix term1 = (1+1+1+1)/4 = 1 and the
            // other three terms are (1-1-1+1)/4 = 0, which gives w = 1, x = y = z = 0.
            term1 = (m00 + m11 + m22 + 1.0f) / 4.0f;
            term2 = (m00 - m11 - m22 + 1.0f) / 4.0f;
            term3 = (-m00 + m11 - m22 + 1.0f) / 4.0f;
            term4 = (-m00 - m11 + m22 + 1.0f) / 4.0f;

            // Rounding in a nearly orthonormal matrix can push a term slightly below zero.
            // Math.Sqrt would then return NaN, so such terms are clamped to zero first.
            if (term1 < 0.0f)
                term1 = 0.0f;
            if (term2 < 0.0f)
                term2 = 0.0f;
            if (term3 < 0.0f)
                term3 = 0.0f;
            if (term4 < 0.0f)
                term4 = 0.0f;

            term1 = Math.Sqrt(term1);
            term2 = Math.Sqrt(term2);
            term3 = Math.Sqrt(term3);
            term4 = Math.Sqrt(term4);

            // The largest component is taken as positive and computed without a sign. The
            // remaining signs come from the off-diagonal sums or differences that belong to that
            // case, which avoids taking signs from components close to zero.
            if ((term1 >= term2) && (term1 >= term3) && (term1 >= term4))
            {
                w = term1 * 1.0f;
                x = term2 * SIGN(m21 - m12);
                y = term3 * SIGN(m02 - m20);
                z = term4 * SIGN(m10 - m01);
            }
            else if ((term2 >= term1) && (term2 >= term3) && (term2 >= term4))
            {
                w = term1 * SIGN(m21 - m12);
                x = term2 * 1.0f;
                y = term3 * SIGN(m10 + m01);
                z = term4 * SIGN(m02 + m20);
            }
            else if ((term3 >= term1) && (term3 >= term2) && (term3 >= term4))
            {
                w = term1 * SIGN(m02 - m20);
                x = term2 * SIGN(m10 + m01);
                y = term3 * 1.0f;
                z = term4 * SIGN(m21 + m12);
            }
            else if ((term4 >= term1) && (term4 >= term2) && (term4 >= term3))
            {
                w = term1 * SIGN(m10 - m01);
                x = term2 * SIGN(m20 + m02);
                y = term3 * SIGN(m21 + m12);
                z = term4 * 1.0f;
            }
            else
            {
                // This branch is reached only when every comparison fails, which happens when the
                // matrix holds NaN, because NaN makes every comparison false.
                throw new Exception("Unable to convert Orientation Matrix to Quaternion.");
            }

            // Normalizing makes the result a unit quaternion even when the matrix is not exactly
            // orthonormal. For a true rotation matrix the four terms squared sum to 1, so the norm
            // is not zero.
            double norm = NORM(w, x, y, z);
            w /= norm;
            x /= norm;
            y /= norm;
            z /= norm;

            double[] orientation = new double[4];
            orientation[0] = w;
            orientation[1] = x;
            orientation[2] = y;
            orientation[3] = z;

            return orientation;
        }

        /// <summary>
        /// Zero counts as positive, so a zero off-diagonal difference never flips a component's
        /// sign.
        /// </summary>
        private double SIGN(double x)
        {
            return x >= 0.0f ? +1 : -1;
        }

        private double NORM(double a, double b, double c, double d)
        {
            return Math.Sqrt(a * a + b * b + c * c + d * d);
        }

        /// <summary>
        /// Verifies whether there are Violations of the selected Supervision type.
        /// </summary>
        /// <param name="type">The Supervision Type that needs to be verified for Violation.</param>
        /// <returns>True if there are Supervision Violations for that specific type of Supervision Violation.</returns>
        public bool HasViolation(SupervisionType type)
        {
            // Only tool position, tool speed and axis range have status arrays here. Every other
            // type, including ToolOrientationSupervision, leaves the list null and returns false.
            bool[] violationList = null;
            switch (type)
            {
                case SupervisionType.ToolPositionSupervision:
                    violationList = this.ToolPositionViolationStatus;
                    break;
                case SupervisionType.ToolSpeedSupervision:
                    violationList = this.ToolSpeedViolationStatus;
                    break;
                case SupervisionType.ToolOrientationSupervision:
                    break;
                case SupervisionType.AxisPositionSupervision:
                    violationList = this.AxisRangeViolationStatus;
                    break;
            }
            // A type whose array was never set, as after the empty constructor, reports no
            // violation instead of throwing.
            if (violationList == null)
                return false;
            bool violation = false;
            // True as soon as any one supervision in the list is flagged. An empty array gives
            // false.
            foreach (bool isViolated in violationList)
                if (isViolated)
                {
                    violation = true;
                    break;
                }

            return violation;
        }

        /// <summary>
        /// This method copies a specified number of elements from an array.
        /// </summary>
        /// <typeparam name="T">Generic type param.</typeparam>
        /// <param name="array">Source array.</param>
        /// <param name="count">Number of elements to.</param>
        /// <returns>A T[] instance array.</returns>
        private static T[] CopyArray<T>(long count, T[] array)
        {
            // Returns null when the source is null or shorter than count, and otherwise returns
            // the first count elements.
            if (array == null || array.Length < count)
                return null;
            T[] copyArray = new T[count];
            for (int i = 0; i < count; ++i)
                copyArray[i] = array[i];
            return copyArray;
        }

        /// <summary>
        /// Collects the main information about the last occurred violation.
        /// </summary>
        public class LastViolation
        {
            /// <summary>
            /// The correlative number of the violation.
            /// </summary>
            private int _violationNumber;
            /// <summary>
            /// Gets the correlative number of the violation, e.g. used to detect a change of data.
            /// </summary>
            public int ViolationNumber
            {
                get { return _violationNumber; }
                private set { _violationNumber = value; }
            }

            /// <summary>
            /// The drive module id of the instance where the violation has occurred.
            /// </summary>
            private short _driveModuleId;
            /// <summary>
            /// Gets the drive module id of the instance where the violation has occurred.
            /// </summary>
            public short DriveModuleId
            {
                get { return _driveModuleId; }
                private set { _driveModuleId = value; }
            }

            /// <summary>
            /// The type of the last occurred violation of the robot.
            /// </summary>
            private SupervisionType _lastViolationType;
            /// <summary>
            /// Gets the type of the last occurred violation of the robot.
            /// </summary>
            public SupervisionType LastViolationType
            {
                get { return _lastViolationType; }
                private set { _lastViolationType = value; }
            }

            /// <summary>
            /// The Id of the last type of the last occurred violation expressed as an integer code.
            /// </summary>
            private int _lastViolatedSupervisionId;
            /// <summary>
            /// Gets the Id of the last type of the last occurred violation expressed as an integer code.
            /// </summary>
            public int LastViolatedSupervisionId
            {
                get { return _lastViolatedSupervisionId; }
                private set { _lastViolatedSupervisionId = value; }
            }

            /// <summary>
            /// The list of affected Speed Supervision (SSV) violating Ids.
            /// </summary>
            private bool[] _violatingSsvIds;
            /// <summary>
            /// Gets the Speed Supervision (SS) Ids of the last safety violation.
            /// </summary>
            public bool[] ViolatingSsvIds
            {
                get { return _violatingSsvIds; }
                private set { _violatingSsvIds = value; }
            }

            /// <summary>
            /// Creates an instance of LastViolation object.
            /// </summary>
            /// <param name="driveModuleId">The drive module id where the violation has occurred.</param>
            /// <param name="violationNumber">The correlative number of the violation, e.g used to detect a change of data.</param>
            /// <param name="lastViolationType">The type of the last violation as a RobScorchViolationType enumeration datatype.</param>
            /// <param name="lastViolatedSupervisionId">The id of the last type of the last violation expressed as an integer code.</param>
            /// <param name="violatingSsvId">The affected Speed Supervision (SSV) ids.</param>
            public LastViolation(short driveModuleId, int violationNumber, RobScorchViolationType lastViolationType,
                int lastViolatedSupervisionId, bool[] violatingSsvId)
            {
                this.DriveModuleId = driveModuleId;
                this.ViolationNumber = violationNumber;
                this.LastViolatedSupervisionId = lastViolatedSupervisionId;
                // The stored type is the mapped SupervisionType, not the raw
                // RobScorchViolationType that was passed in.
                this.LastViolationType = MapSafetyViolationType(lastViolationType);
                this.ViolatingSsvIds = violatingSsvId;
            }

            /// <summary>
            /// Maps the violation type from RobScorchViolationType enum to SupervisionType enum.
            /// </summary>
            /// <param name="type">the violation type of type type RobScorchViolationType.</param>
            /// <returns>the corresponding type of type SupervisionType.</returns>
            private SupervisionType MapSafetyViolationType(RobScorchViolationType type)
            {
                // Types with no case below, such as Undefined, OSR, the reduced speed types,
                // EMSTOP and Other, map to UNKNOWN.
                SupervisionType mappedType = SupervisionType.UNKNOWN;
                switch (type)
                {
                    case RobScorchViolationType.RobScorchViolationTypeSTZ:
                        mappedType = SupervisionType.ToolPositionSupervision;
                        break;
                    case RobScorchViolationType.RobScorchViolationTypeSAR:
                        mappedType = SupervisionType.AxisPositionSupervision;
                        break;
                    case RobScorchViolationType.RobScorchViolationTypeSTS:
                        mappedType = SupervisionType.ToolSpeedSupervision;
                        break;
                    case RobScorchViolationType.RobScorchViolationTypeSAS:
                        mappedType = SupervisionType.AxisSpeedSupervision;
                        break;
                    case RobScorchViolationType.RobScorchViolationTypeTOM:
                        mappedType = SupervisionType.ToolOrientationSupervision;
                        break;
                    case RobScorchViolationType.RobScorchViolationTypeSST:
                        mappedType = SupervisionType.StandstillSupervision;
                        break;
                    case RobScorchViolationType.RobScorchViolationTypeNone:
                        mappedType = SupervisionType.None;
                        break;
                }

                return mappedType;
            }

            private string ListToString(bool[] list)
            {
                if (list == null)
                    return "[]";
                String output = "[ ";
                foreach (bool o in list)
                {
                    output += o.ToString();
                    output += " ";
                }
                output += "]";

                return output;
            }

            /// <summary>
            /// Converts the LastViolation object to a string object.
            /// </summary>
            /// <returns>A string instance.</returns>
            public override string ToString()
            {
                return "\nViolationNumber: " + this.ViolationNumber.ToString() +
                    ",\nDriveModuleId: " + this.DriveModuleId.ToString() +
                    ",\nLastViolationType: " + this.LastViolationType.ToString() +
                    ",\nLastViolatedSupervisionId: " + this.LastViolatedSupervisionId.ToString() +
                    ",\nViolatingSsvIds: " + this.ListToString(this.ViolatingSsvIds) + "\n";
            }

        }

    }
}
