/*
 * Adds each binding from the sequence to the given collection in order, so callers can register a
 * whole set of bindings at once.
 */
using System.Collections.Generic;

namespace Fenbera.Applications.DrawAnywhere
{
    public static class CommandBindingHelper
    {
        public static void AddCommandBindings(System.Windows.Input.CommandBindingCollection commandBindingCollection, IEnumerable<System.Windows.Input.CommandBinding> commandBindings)
        {
            foreach (var v in commandBindings)
            {
                commandBindingCollection.Add(v);
            }
        }
    }
}
