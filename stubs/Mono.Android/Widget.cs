// Stand-in for Android.Views and Android.Widget (Xamarin.Android): the widgets of the app's layout,
// raising their events through Android's own calls (DispatchTouchEvent, the Checked setter,
// PerformCompletion). Nothing is drawn.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android
{
    public class Resource
    {
        public class Layout
        {
            public const int SimpleDropDownItem1Line = 0x0109000a;
        }
    }
}

namespace Android.Views
{
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2 }

    public enum MetaKeyStates { None = 0 }

    public class MotionEvent
    {
        readonly float x, y;

        MotionEvent(MotionEventActions action, float x, float y) { Action = action; this.x = x; this.y = y; }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState) => new MotionEvent(action, x, y);

        public MotionEventActions Action { get; }
        public float GetX() => x;
        public float GetY() => y;
    }

    public class View
    {
        public View(Context context) { }

        public int Id { get; set; }

        public event EventHandler<TouchEventArgs> Touch;

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            var handler = Touch;
            if (handler == null)
                return false;
            var args = new TouchEventArgs(true, e);
            handler(this, args);
            return args.Handled;
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public Drawable Drawable { get; private set; }
        public void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable(bm);
    }

    public class CompoundButton : TextView
    {
        bool isChecked;

        public CompoundButton(Context context) : base(context) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
    }

    public interface IListAdapter
    {
        int Count { get; }
        object GetItem(int position);
    }

    public class ArrayAdapter<T> : IListAdapter
    {
        readonly T[] objects;
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) { this.objects = objects; }
        public int Count => objects.Length;
        public T GetItem(int position) => objects[position];
        object IListAdapter.GetItem(int position) => GetItem(position);
    }

    public abstract class AdapterView : View
    {
        protected AdapterView(Context context) : base(context) { }

        public class ItemClickEventArgs : EventArgs
        {
            /// <summary>
            /// Keeps none of its arguments, so Position and Id, which Android's event gives, are
            /// not available.
            /// </summary>
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { }
        }
    }

    // The drop-down offers every item of the adapter.
    public class AutoCompleteTextView : TextView
    {
        public AutoCompleteTextView(Context context) : base(context) { }

        public IListAdapter Adapter { get; set; }
        /// <summary>
        /// This is a plain value here, whereas Android's setListSelection does nothing while the
        /// drop-down is not showing.
        /// </summary>
        public int ListSelection { get; set; } = -1;

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        // Replaces the text with the selected item, then tells the item click listener.
        public void PerformCompletion()
        {
            if (Adapter == null || ListSelection < 0 || ListSelection >= Adapter.Count)
                return;
            Text = Adapter.GetItem(ListSelection).ToString();
            // Sends no parent and the text box itself as the clicked view, whereas Android passes
            // the drop-down's list and the row that was picked.
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(null, this, ListSelection, ListSelection));
        }
    }
}
