// Stand-in for OpenNETCF's ListBox2 (OpenNETCF is not served by any registry): an owner-drawn list
// with only the members ceTwit uses. Each visible row is painted by the DrawItem handler; the list
// keeps a selection, answers Up/Down (Left/Right go on to the form), the mouse and its scroll bar,
// and scrolls in EnsureVisible.
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace OpenNETCF.Windows.Forms
{
    public enum DrawMode { Normal, OwnerDrawFixed }

    public delegate void DrawItemEventHandler(object sender, DrawItemEventArgs e);

    public class ListItem
    {
    }

    public class DrawItemEventArgs : EventArgs
    {
        public DrawItemEventArgs(Graphics graphics, Rectangle bounds, int index)
        {
            Graphics = graphics;
            Bounds = bounds;
            Index = index;
        }

        public Graphics Graphics { get; private set; }
        public Rectangle Bounds { get; private set; }
        public int Index { get; private set; }

        public void DrawBackground(Color color)
        {
            using (Brush brush = new SolidBrush(color))
            {
                Graphics.FillRectangle(brush, Bounds);
            }
        }
    }

    public class ListBox2 : Control
    {
        public class ItemCollection : CollectionBase
        {
            private readonly ListBox2 owner;

            internal ItemCollection(ListBox2 owner)
            {
                this.owner = owner;
            }

            public object this[int index]
            {
                get { return List[index]; }
            }

            public int Add(object item)
            {
                return List.Add(item);
            }

            protected override void OnInsertComplete(int index, object value)
            {
                owner.Changed();
            }

            protected override void OnClearComplete()
            {
                owner.selectedIndex = -1;
                owner.topIndex = 0;
                owner.Changed();
            }
        }

        private readonly VScrollBar scrollBar = new VScrollBar();
        private int selectedIndex = -1;
        private int topIndex;
        private int itemHeight = 16;
        private int updating;

        public ListBox2()
        {
            Items = new ItemCollection(this);
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            BackColor = Color.White;
            scrollBar.Dock = DockStyle.Right;
            scrollBar.Visible = false;
            scrollBar.Scroll += delegate { topIndex = scrollBar.Value; Invalidate(); };
            Controls.Add(scrollBar);
        }

        public event DrawItemEventHandler DrawItem;

        public ItemCollection Items { get; private set; }
        public DrawMode DrawMode { get; set; }
        public bool ShowLines { get; set; }
        public bool ShowScrollbar { get; set; }
        public bool WrapText { get; set; }

        public int ItemHeight
        {
            get { return itemHeight; }
            set { itemHeight = Math.Max(1, value); Changed(); }
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                selectedIndex = value < 0 || value >= Items.Count ? -1 : value;
                Invalidate();
            }
        }

        private int VisibleCount
        {
            get { return Math.Max(1, ClientSize.Height / itemHeight); }
        }

        public void BeginUpdate()
        {
            updating++;
        }

        public void EndUpdate()
        {
            updating = Math.Max(0, updating - 1);
            Changed();
        }

        public void EnsureVisible(int index)
        {
            if (index < 0 || index >= Items.Count)
                return;
            if (index < topIndex)
                topIndex = index;
            else if (index >= topIndex + VisibleCount)
                topIndex = index - VisibleCount + 1;
            Changed();
        }

        private void Changed()
        {
            if (updating > 0)
                return;
            int maxTop = Math.Max(0, Items.Count - VisibleCount);
            topIndex = Math.Max(0, Math.Min(topIndex, maxTop));
            scrollBar.Visible = ShowScrollbar && maxTop > 0;
            scrollBar.Maximum = Math.Max(0, Items.Count - 1);
            scrollBar.LargeChange = VisibleCount;
            scrollBar.Value = topIndex;
            Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Changed();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            int width = ClientSize.Width - (scrollBar.Visible ? scrollBar.Width : 0);
            for (int i = topIndex; i < Items.Count && (i - topIndex) * itemHeight < ClientSize.Height; i++)
            {
                Rectangle bounds = new Rectangle(0, (i - topIndex) * itemHeight, width, itemHeight);
                if (DrawMode == DrawMode.OwnerDrawFixed && DrawItem != null)
                {
                    DrawItem(this, new DrawItemEventArgs(e.Graphics, bounds, i));
                }
                else
                {
                    TextRenderer.DrawText(e.Graphics, Convert.ToString(Items[i]), Font, bounds, ForeColor,
                        TextFormatFlags.WordBreak);
                }
                if (ShowLines)
                    e.Graphics.DrawLine(SystemPens.ControlDark, bounds.Left, bounds.Bottom - 1, bounds.Right, bounds.Bottom - 1);
            }
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Left and Right are handed on to the form's KeyDown, as the real control does.
            return keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Left || keyData == Keys.Right || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Up && selectedIndex > 0)
                SelectedIndex = selectedIndex - 1;
            else if (e.KeyCode == Keys.Down && selectedIndex < Items.Count - 1)
                SelectedIndex = selectedIndex + 1;
            else
                return;
            EnsureVisible(selectedIndex);
            e.Handled = true;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            int index = topIndex + e.Y / itemHeight;
            if (index < Items.Count)
                SelectedIndex = index;
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            topIndex -= e.Delta / 120;
            Changed();
        }
    }
}
