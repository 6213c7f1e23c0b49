/*
 * A grid widget whose cells are text boxes. The Rows and Columns properties are clamped to 1–20.
 * Changing either one adds or removes the matching grid definitions, then reflows the cells. Each
 * cell's text is bound by its row-major index into the Values collection. While every cell is
 * empty and IsSized is false, layout passes size the grid from the widget's dimensions. The size
 * chooser panel is shown and hidden through commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Fenbera.Applications.DrawAnywhere.Widgets
{
    /// <summary>
    /// Interaction logic for Matrix.xaml
    /// </summary>
    [Widget("Matrix", Description = "Matrix where each cell can contain text.")]
    [WidgetValueProperty("ValuesProperty")]
    [WidgetValueProperty("RowsProperty", Category = "Layout")]
    [WidgetValueProperty("ColumnsProperty", Category = "Layout")]
    public partial class Matrix : Widget
    {
        /// <summary>
        /// Rows defaults to 3 and is coerced by CoerceBetween, so the change callback only ever
        /// receives values in 1..20.
        /// </summary>
        public static readonly DependencyProperty RowsProperty = DependencyProperty.Register(
            "Rows", typeof(int), typeof(Matrix), new FrameworkPropertyMetadata(3, OnRowsChanged, CoerceBetween));

        public static readonly RoutedEvent RowsChangedEvent = EventManager.RegisterRoutedEvent(
            "RowsChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<int>), typeof(Matrix));

        public int Rows
        {
            get { return (int)GetValue(RowsProperty); }
            set { SetValue(RowsProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<int> RowsChanged;

        /// <summary>
        /// Packs the old and new values into routed-style args and forwards them to the overridable
        /// instance method.
        /// </summary>
        private static void OnRowsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            Matrix matrix = (Matrix)obj;
            RoutedPropertyChangedEventArgs<int> e = new RoutedPropertyChangedEventArgs<int>((int)args.OldValue, (int)args.NewValue, RowsChangedEvent);
            matrix.OnRowsChanged(e);
        }

        /// <summary>
        /// The grid is rebuilt before handlers run, so they see the new layout. Handlers are
        /// invoked directly through the CLR event rather than raised along the element tree.
        /// </summary>
        protected virtual void OnRowsChanged(RoutedPropertyChangedEventArgs<int> args)
        {
            changedRows();
            if (RowsChanged != null)
                RowsChanged(this, args);
        }

        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register(
            "Columns", typeof(int), typeof(Matrix), new FrameworkPropertyMetadata(3, OnColumnsChanged, CoerceBetween));

        public static readonly RoutedEvent ColumnsChangedEvent = EventManager.RegisterRoutedEvent(
            "ColumnsChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<int>), typeof(Matrix));

        public int Columns
        {
            get { return (int)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<int> ColumnsChanged;

        private static void OnColumnsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            Matrix matrix = (Matrix)obj;
            RoutedPropertyChangedEventArgs<int> e = new RoutedPropertyChangedEventArgs<int>((int)args.OldValue, (int)args.NewValue, ColumnsChangedEvent);
            matrix.OnColumnsChanged(e);
        }

        protected virtual void OnColumnsChanged(RoutedPropertyChangedEventArgs<int> args)
        {
            changedColumns();
            if (ColumnsChanged != null)
                ColumnsChanged(this, args);
        }

        /// <summary>
        /// Clamps to the range 1..20, for example 0 becomes 1, 25 becomes 20 and 7 stays 7.
        /// </summary>
        private static object CoerceBetween(DependencyObject element, object value)
        {
            int actual = (int)value;

            actual = Math.Max(actual, 1);
            actual = Math.Min(actual, 20);

            return actual;
        }

        /// <summary>
        /// Registered with no default value; the constructor assigns a fresh collection, and each
        /// cell binds to one of its positions.
        /// </summary>
        public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register(
            "Values", typeof(StringObservableCollection), typeof(Matrix));

        public StringObservableCollection Values
        {
            get { return (StringObservableCollection)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        /// <summary>
        /// Holds the cell boxes in row-major order, so the box at position i*Columns+j sits at row
        /// i and column j.
        /// </summary>
        List<TextBox> matrixCells = new List<TextBox>();

        private void changedRows()
        {
            // Positive diff adds definitions, negative removes from the end. For example, Rows 5
            // against 3 definitions gives diff 2, and Rows 2 against 4 definitions makes the loop
            // run twice.
            int diff = Rows - matrix.RowDefinitions.Count;

            if (diff > 0)
            {
                for (int i = 1; i <= diff; i++)
                {
                    matrix.RowDefinitions.Add(new RowDefinition());
                }
            }
            if (diff < 0)
            {
                for (int i = -1; i >= diff; i--)
                {
                    // Last() throws InvalidOperationException on an empty collection, which is
                    // swallowed so the loop simply finishes.
                    try { matrix.RowDefinitions.Remove(matrix.RowDefinitions.Last()); }
                    catch (InvalidOperationException) { } // Do nothing if it's failed because the only rows are "User Rows"
                }
            }

            updateCells();
        }

        private void changedColumns()
        {
            // Same add/remove logic as changedRows, applied to column definitions.
            int diff = Columns - matrix.ColumnDefinitions.Count;

            if (diff > 0)
            {
                for (int i = 1; i <= diff; i++)
                {
                    matrix.ColumnDefinitions.Add(new ColumnDefinition());
                }
            }
            if (diff < 0)
            {
                for (int i = -1; i >= diff; i--)
                {
                    try { matrix.ColumnDefinitions.Remove(matrix.ColumnDefinitions.Last()); }
                    catch (InvalidOperationException) { } // Do nothing if it's failed because the only columns are "User Columns"
                }
            }

            updateCells();
        }

        private void updateCells()
        {
            int index = 0;

            // Existing boxes get their row and column reassigned, because a new column count
            // remaps flat indexes. With 3 columns index 3 is (1,0); with 4 columns it becomes
            // (0,3).
            for (int i = 0; i < Rows; i++)
            {
                for (int j = 0; j < Columns; j++)
                {
                    // Row-major flat index: with 4 columns, cell (1, 2) gets index 6.
                    index = i * Columns + j;

                    try
                    {
                        // List.ElementAt throws ArgumentOutOfRangeException past the end, which is
                        // the signal that this index has no box yet.
                        TextBox textBox = matrixCells.ElementAt(index);

                        Grid.SetRow(textBox, i);
                        Grid.SetColumn(textBox, j);

                        textBox.TabIndex = index;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        addCellToIndex(index, i, j);
                    }
                }
            }

            // Drops boxes beyond the new last index. Shrinking 3x3 to 2x2 gives lastCellIndex 3,
            // so boxes 4 through 8 leave both the list and the grid. Values is not trimmed.
            int lastCellIndex = Rows * Columns - 1;
            List<TextBox> cellsToRemove = new List<TextBox>();
            foreach (TextBox textBox in matrixCells)
            {
                if (matrixCells.IndexOf(textBox) > lastCellIndex)
                {
                    cellsToRemove.Add(textBox);
                }
            }

            foreach (TextBox textBox in cellsToRemove)
            {
                matrixCells.Remove(textBox);
                matrix.Children.Remove(textBox);
            }
        }

        /// <summary>
        /// Focusing any cell hides the size chooser.
        /// </summary>
        private void tb_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            gridSizeChooser.Visibility = Visibility.Hidden;
        }

        private void addCellToIndex(int index, int row, int column)
        {
            TextBox newTB = new TextBox();
            // Indexes are visited in ascending order, so a missing index equals the list's count
            // and Insert appends.
            matrixCells.Insert(index, newTB);

            try 
            {
                // This is only a probe. When Values is shorter, an empty string is inserted so the
                // path Values[index] resolves. When it is long enough, the cell rebinds to the
                // text already stored there.
                Values.ElementAt(index);
            }
            catch (ArgumentOutOfRangeException)
            {
                Values.Insert(index, "");    
            }

            // Binds to the element named "This" so the cells follow the widget's border and
            // foreground settings.
            newTB.SetBinding(Control.BorderBrushProperty, new Binding("BorderBrush") { ElementName = "This" });
            newTB.SetBinding(Control.ForegroundProperty, new Binding("Foreground") { ElementName = "This" });
            newTB.SetBinding(Control.BorderThicknessProperty, new Binding("BorderThickness") { ElementName = "This" });
            // The index in the path is fixed when the box is created. Cells are only appended or
            // removed at the end, so each box keeps its flat index while its row and column move.
            newTB.SetBinding(TextBox.TextProperty, new Binding(String.Format("Values[{0}]", index)));
            newTB.Template = (ControlTemplate)FindResource("MatrixCellTextBox");
            newTB.Background = new SolidColorBrush(Colors.Transparent);
            newTB.TabIndex = index;
            newTB.GotKeyboardFocus += tb_GotKeyboardFocus;

            Grid.SetRow(newTB, row);
            Grid.SetColumn(newTB, column);

            matrix.Children.Add(newTB);
        }

        public Matrix()
        {
            InitializeComponent();
            
            gridSizeChooser.Visibility = Visibility.Hidden;
            // Must be set before Loaded runs the first updateCells, which inserts into Values.
            Values = new StringObservableCollection();

            CommandBindingHelper.AddCommandBindings(this.CommandBindings, new List<CommandBinding>
                {
                    new CommandBinding(MatrixCommands.ShowSizeChooser, (x, ex) => ShowSizeChooser()),
                    new CommandBinding(MatrixCommands.HideSizeChooser, (x, ex) => HideSizeChooser()),
                });

            Loaded += Matrix_Loaded;
            LayoutUpdated += Matrix_LayoutUpdated;
        }

        /// <summary>
        /// Once true, Matrix_LayoutUpdated no longer overrides Rows and Columns.
        /// </summary>
        public bool IsSized = false;

        private void Matrix_LayoutUpdated(object sender, EventArgs e)
        {
            if (IsEmpty && IsLoaded && !IsSized)
            {
                // One cell per 70 units, for example a height of 200 gives ceil(2.857) = 3 rows.
                // Coercion caps the result at 20. Re-setting an unchanged value fires no change
                // callback.
                Rows = (int)Math.Ceiling(WidgetSize.Height / 70);
                Columns = (int)Math.Ceiling(WidgetSize.Width / 70);
            }
        }

        /// <summary>
        /// Also true when there are no cells at all.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                foreach (var cell in matrixCells)
                {
                    if (!String.IsNullOrEmpty(cell.Text))
                        return false;
                }
                return true;
            }
        }

        public override void OnPlaced(EventArgs args)
        {
            base.OnPlaced(args);
            IsSelected = true;

            // Focuses the first cell when one exists; with no cells the index throws and nothing
            // happens.
            try
            {
                matrixCells[0].Focus();
            }
            catch (ArgumentOutOfRangeException)
            { }
        }

        private void Matrix_Loaded(object sender, RoutedEventArgs e)
        {
            // Each call ends in updateCells using both current counts, so with the defaults the
            // first call already builds 9 cells.
            changedColumns();
            changedRows();
            // The border is half the left drawing thickness, for example 4 gives 2.
            BorderThickness = new Thickness(DrawingThickness.Left / 2);
        }

        public void ShowSizeChooser()
        {
            gridSizeChooser.Visibility = Visibility.Visible;
            textBoxRows.Focus();
            // Marks the widget as sized so layout passes stop auto-sizing it.
            IsSized = true;
        }

        public void HideSizeChooser()
        {
            gridSizeChooser.Visibility = Visibility.Hidden;
            // Focusing the first cell also triggers tb_GotKeyboardFocus, which sets the same
            // hidden state.
            matrixCells[0].Focus();
        }
    }
}
