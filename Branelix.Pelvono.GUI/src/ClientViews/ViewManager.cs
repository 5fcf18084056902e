/*
 * Static registry of the view factory, which can be set once, and of the current command owner,
 * kept on a stack.
 */
using System;
using System.Collections.Generic;
using ClientLogic;
using Branelix.Zalsazo.ClientLogic;

namespace Branelix.Pelvono.GUI.ClientViews
{
    public static class ViewManager
    {
        static IViewFactory _viewFactory;
        public static IViewFactory ViewFactory
        {
            get { return _viewFactory; }
            set
            {
                // A second assignment throws until ResetAllFactories clears the field.
                if (_viewFactory != null) throw new InvalidOperationException("ViewFactory already set");
                _viewFactory = value;
            }
        }

        /// <summary>
        /// Having no factory is treated as design mode.
        /// </summary>
        public static bool IsDesignMode { get { return ViewFactory == null; } }

        public static IView CommandOwner { get; private set; }
        static readonly Stack<IView> CommandOwnerStack = new Stack<IView>();

        public static void SetCommandOwner(IView newOwner)
        {
            // The previous owner, even if it is null, is pushed so that ResetCommandOwner can
            // restore it. Calls must come in pairs.
            CommandOwnerStack.Push(CommandOwner);
            CommandOwner = newOwner;
        }

        public static void ResetCommandOwner()
        {
            // Without a matching SetCommandOwner the stack is empty, and Pop throws
            // InvalidOperationException.
            CommandOwner = CommandOwnerStack.Pop();
        }

        internal static void ResetAllFactories()
        {
            _viewFactory = null;
            // The stack is emptied, but CommandOwner keeps its current value.
            CommandOwnerStack.Clear();
        }
    }
}
