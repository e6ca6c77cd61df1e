/*
 * A notifying record of one device's membership in one agency: its name there, icon colour and
 * file, assignment, assignment override and on-duty flag. Each setter writes its field and calls
 * OnPropertyChanged with the property name. Equals compares the record field by field.
 */
using MiteRia.Data.Interface;

using Util.MVVM;

namespace MiteRia.Data
{
    public class Membership : NotifyBase<Membership>, IMembership
    {
        #region Properties

        private int _device;
        private int _agency;
        private string _agencyDeviceName;
        private string _iconColor;
        private string _iconFileName;
        /// <summary>
        /// This is kept as a string even though it holds an id, so Equals compares it with ordinal
        /// string equality.
        /// </summary>
        private string _assignment;
        private bool _assignmentOverride;
        private bool _onDuty;

        public int Device
        {
            get { return _device; }
            set { _device = value; OnPropertyChanged("Device"); }
        }
        public int Agency
        {
            get { return _agency; }
            set { _agency = value; OnPropertyChanged("Agency"); }
        }
        /// <summary>
        /// Name of the device within the agency
        /// </summary>
        public string AgencyDeviceName
        {
            get { return _agencyDeviceName; }
            set { _agencyDeviceName = value; OnPropertyChanged("AgencyDeviceName"); }
        }
        public string IconColor
        {
            get { return _iconColor; }
            set { _iconColor = value; OnPropertyChanged("IconColor"); }
        }
        public string IconFileName
        {
            get { return _iconFileName; }
            set { _iconFileName = value; OnPropertyChanged("IconFileName"); }
        }
        /// <summary>
        /// Id of the device's assignment in the agency
        /// </summary>
        public string Assignment
        {
            get { return _assignment; }
            set { _assignment = value; OnPropertyChanged("Assignment"); }
        }
        public bool AssignmentOverride
        {
            get { return _assignmentOverride; }
            set { _assignmentOverride = value; OnPropertyChanged("AssignmentOverride"); }
        }
        public bool OnDuty
        {
            get { return _onDuty; }
            set { _onDuty = value; OnPropertyChanged("OnDuty"); }
        }
        #endregion
        #region Methods
        /// <summary>
        /// The result is true only when all eight properties match, so a change in OnDuty or
        /// AssignmentOverride alone makes two memberships differ. Strings are compared by value
        /// with ==, and a null argument gives false.
        /// </summary>
        public bool Equals(IMembership m)
        {
            return m != null
                && m.Device == this.Device
                && m.Agency == this.Agency
                && m.AgencyDeviceName == this.AgencyDeviceName
                && m.IconColor == this.IconColor
                && m.IconFileName == this.IconFileName
                && m.Assignment == this.Assignment
                && m.AssignmentOverride == this.AssignmentOverride
                && m.OnDuty == this.OnDuty;
        }
        #endregion
    }
}
