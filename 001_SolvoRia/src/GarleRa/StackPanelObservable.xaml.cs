using System;
using System.Windows;
using System.Windows.Controls;

namespace GarleRa
{
    /// <summary>
    /// La classe ne rajoute qu’un observable à la classe avec laquelle elle est créée.
    /// </summary>
    public sealed class StackPanelObservable : StackPanel
    {
        /// <summary>
        /// Wraps the panel's Children so columns are added and removed through this collection.
        /// </summary>
        private ColumnCollection Children_observable;

        public StackPanelObservable()
        {
            Children_observable = new(Children);
            Children_observable.AddChanged(new EventHandler(_modification));
        }

        public ColumnCollection GetColumns()
        {
            return Children_observable;
        }

        /// <summary>
        /// Replacing the collection does not carry over the change handler attached in the
        /// constructor.
        /// </summary>
        public void SetColumns(ColumnCollection value)
        {
            Children_observable = value;
        }

        /// <summary>
        /// Attached to every column change; it does nothing.
        /// </summary>
        private void _modification(object? sender, EventArgs e)
        {
        }
    }
}
