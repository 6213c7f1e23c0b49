/*
 * Event arguments and their handler delegate, reporting a selection change that carries only the
 * new selected value.
 */
using System;
namespace Fenbera.Applications.DrawAnywhere.Widgets
{
    public delegate void IsSelectedChangedHandler(object sender, IsSelectedChangedArgs args);

    public class IsSelectedChangedArgs : EventArgs
    {
        public IsSelectedChangedArgs(bool isSelected, bool oldValue)
        {
            IsSelected = isSelected;
        }

        public bool IsSelected { get; private set; }
    }
}
