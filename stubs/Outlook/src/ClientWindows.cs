// Stands in for the mail client's object model: the base of its collections of explorer and inspector windows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// The explorers or inspectors the client opened; closed ones no longer count.
    /// </summary>
    public abstract class ClientWindows<T, TWindow> : ClientObject
        where T : ClientWindowObject<TWindow>
        where TWindow : Form
    {
        private readonly List<T> _windows = new List<T>();

        protected ClientWindows(OutlookApplication application)
            : base(application)
        {
        }

        public IEnumerable<T> OpenWindows
        {
            get { return _windows.Where(w => w.IsOpen); }
        }

        public object Parent
        {
            get { return Application; }
        }

        public int Count
        {
            get { return OpenWindows.Count(); }
        }

        public IEnumerator GetEnumerator()
        {
            return OpenWindows.ToList().GetEnumerator();
        }

        protected T OpenAt(object index)
        {
            return OpenWindows.ElementAt(Convert.ToInt32(index) - 1);
        }

        protected T Track(T window)
        {
            _windows.Add(window);
            return window;
        }
    }
}
