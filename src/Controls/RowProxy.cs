using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using StratumWin.Native;

namespace StratumWin.Controls
{
    /// <summary>
    /// A live, index-safe view of one displayed dataset row for the WPF
    /// DataGrid. No cell text is copied: this stores only a row index into
    /// the native Dataset, exposes each cell as an indexer binding target,
    /// and raises <see cref="PropertyChanged"/> for "Item[]" when told the
    /// row's cells changed.
    /// </summary>
    public sealed class RowProxy : INotifyPropertyChanged, IEquatable<RowProxy>
    {
        private readonly Dataset _ds;
        
        public bool Equals(RowProxy? other)
        {
            // Two proxies are equal when they have the same display row over the same Dataset
            // instance. VirtualRowList hands out a new proxy on every access, so this is what lets
            // separately created proxies for one row stand in for each other.
            return other is not null && other.DisplayRow == DisplayRow && ReferenceEquals(other._ds, _ds);
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as RowProxy);
        }

        public override int GetHashCode()
        {
            // Only DisplayRow is hashed, which stays consistent with Equals because equal proxies
            // always share it.
            return DisplayRow;
        }

        public int DisplayRow
        {
            get;
        }

        public long AbsoluteRow
        {
            get;
        }

        public bool IsFilteredOut
        {
            get;
        }

        /// <summary>The native mark flag, read from the Dataset on each get, same as <see cref="this[int]"/>. No value is cached; refreshes are signalled by <see cref="NotifyMarkChanged"/>.</summary>
        public bool IsMarked
        {
            get { return _ds.IsRowMarked(AbsoluteRow); }
        }

        /// <summary>Fires PropertyChanged("IsMarked") so bindings re-evaluate. Call it after any mark change.</summary>
        public void NotifyMarkChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsMarked)));
        }

        /// <summary>
        /// The style is looked up again on every get, for this single absolute row, and is null
        /// when the dataset has no row styles.
        /// </summary>
        private RowLook? Look => RowStyleApi.HasRowStyles(_ds)
            ? RowStyleApi.RowLooks(_ds, new[] { (int)AbsoluteRow }).FirstOrDefault()
            : null;
        
        /// <summary>The row's style glyph, or null when the row has no style shape.</summary>
        public ImageSource? StyleGlyph => Look is { Shape.Length: > 0 } l
            ? RowStyleGlyphs.Glyph(l.Shape, StyleColor.From(l.Color), (int)EngineConstants.RowStyle.GlyphImageSize)
            : null;

        /// <summary>Left margin for the row-mark dot.</summary>
        public Thickness DotMargin => new(
            (RowStyleApi.HasRowStyles(_ds) ? EngineConstants.RowStyle.StyledDotCenterX : EngineConstants.RowStyle.PlainDotCenterX)
            - EngineConstants.RowMark.DotDiameter / 2.0, 0, 0, 0);
        

        /// <summary>A row's style changed: re-read StyleStripe/StyleGlyph/DotMargin.</summary>
        public void NotifyStyleChanged()
        {                
        // One event per style-dependent property, so bindings on each of them re-evaluate.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StyleStripe"));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StyleGlyph)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DotMargin)));
        }

        private static Brush Frozen(Brush b) { b.Freeze(); return b; }

        /// <summary>True while the row is selected. Reads the native flag per get like IsMarked; refresh via NotifyRowSelectionChanged.</summary>
        public bool IsRowSelected => _ds.DatasheetRowIsSelected(DisplayRow);

        public void NotifyRowSelectionChanged() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRowSelected)));

        /// <summary>User missing-value flags resolved lazily by cell from
        /// the native Dataset.</summary>
        public MissingLookup UserMissing { get; }

        public RowProxy(Dataset ds, int displayRow)
        {
            _ds = ds;
            DisplayRow = displayRow;
            // AbsoluteRow and IsFilteredOut are fixed when the proxy is built. Cell text, marks,
            // missing flags, styles and selection are re-read from the Dataset on every get.
            AbsoluteRow = ds.GridAbsoluteRow(displayRow);
            IsFilteredOut = ds.IsRowFilteredOut(AbsoluteRow);
            UserMissing = new MissingLookup(this);
        }

        /// <summary>Per-cell missing-value flag lookup that delegates to the
        /// dataset via the proxy.</summary>
        public sealed class MissingLookup
        {
            private readonly RowProxy _row;
            internal MissingLookup(RowProxy row) { _row = row; }
            /// <summary>
            /// Read per call from the Dataset using the row's absolute index.
            /// </summary>
            public bool this[int col] => _row._ds.CellIsUserMissing(_row.AbsoluteRow, col);
        }

        /// <summary>Tells WPF to re-read every cell in the row so a change
        /// shows up without rebuilding the grid.</summary>
        public void NotifyChanged()
        {
            // "Item[]" is the property name WPF uses for indexer changes, so this refreshes every
            // "[n]" cell binding on the row at once.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>Indexer used by bindings: Binding "[3]" targets
        /// row[3]. WPF calls get; PropertyChanged("Item[]") tells it to
        /// re-read every cell.</summary>
        public string this[int col]
        {
            // The text is read from the Dataset on each get and never cached here.
            get => _ds.Cell(AbsoluteRow, col);
            // Writes are accepted and discarded, so cell values always come from the Dataset.
            set { /* grid editing is not supported */ }
        }
    }

    // Read-only virtual list that hands out a RowProxy per displayed row, created on demand.
    public sealed class VirtualRowList : IReadOnlyList<RowProxy>, IList
    {
        private readonly Dataset _ds;
        public VirtualRowList(Dataset ds) { _ds = ds; }

        /// <summary>
        /// The count is clamped to int.MaxValue because IList indexes are int. Rows past that point
        /// are not exposed.
        /// </summary>
        public int Count => (int)Math.Min((long)_ds.RowCount, int.MaxValue);

        /// <summary>
        /// A new proxy is built on each access and nothing is stored.
        /// </summary>
        public RowProxy this[int index] => new RowProxy(_ds, index);

        public IEnumerator<RowProxy> GetEnumerator()
        {
            int n = Count;
            for (int i = 0; i < n; i++) yield return new RowProxy(_ds, i);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        object? IList.this[int index]
        {
            get => this[index];
            set => throw new NotSupportedException();
        }

        public bool IsReadOnly => true;

        public bool IsFixedSize => true;

        public bool IsSynchronized => false;

        public object SyncRoot => this;

        public int Add(object? value) => throw new NotSupportedException();

        public void Clear() => throw new NotSupportedException();

        public bool Contains(object? value)
        {
            if (value is not RowProxy proxy) return false;
            int index = proxy.DisplayRow;
            // Membership is decided by the display-row range alone.
            return index >= 0 && index < Count;
        }

        public int IndexOf(object? value)
        {
            return value is RowProxy proxy ? proxy.DisplayRow : -1;
        }

        public void Insert(int index, object? value) => throw new NotSupportedException();

        public void Remove(object? value) => throw new NotSupportedException();

        public void RemoveAt(int index) => throw new NotSupportedException();

        public void CopyTo(Array array, int index)
        {
            int n = Count;
            // This writes Count items starting at the given index, so the target array needs room
            // for all of them.
            for (int i = 0; i < n; i++) array.SetValue(this[i], index + i);
        }
    }
}
