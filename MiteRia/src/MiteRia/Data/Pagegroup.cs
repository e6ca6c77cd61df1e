/*
 * A notifying record of one pagegroup with its id, title, membership flag and selection flag. Each
 * setter writes its field and then calls OnPropertyChanged with the property name.
 */
using MiteRia.Data.Interface;

using Util.MVVM;

namespace MiteRia.Data
{
    public class Pagegroup : NotifyBase<Pagegroup>, IPagegroup
    {
        #region Properties

        private int _id;
        private string _title;
        private bool _member;
        private bool _selected;

        public int Id
        {
            get { return _id; }
            set { _id = value; OnPropertyChanged("Id"); }
        }
        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }
        /// <summary>
        /// This device receives the pagegroup's alerts
        /// </summary>
        public bool Member
        {
            get { return _member; }
            set { _member = value; OnPropertyChanged("Member"); }
        }
        /// <summary>
        /// Checked in the create alert window
        /// </summary>
        public bool Selected
        {
            get { return _selected; }
            set { _selected = value; OnPropertyChanged("Selected"); }
        }
        #endregion
        #region Methods
        public bool Equals(IPagegroup pg)
        {
            // Selected is left out, so ticking a pagegroup in the window does not make it differ
            // from the same pagegroup as received. A null argument gives false.
            return pg != null && pg.Id == this.Id && pg.Title == this.Title && pg.Member == this.Member;
        }
        #endregion
    }
}
