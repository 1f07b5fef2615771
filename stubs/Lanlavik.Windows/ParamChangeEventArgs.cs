// Stand-in for the maker's framework class Lanlavik.Windows.ParamChangeEventArgs: the parameter a form is shown with,
// handed to its PrepareParamChanged and ParamChanged handlers.
using System;

namespace Lanlavik.Windows
{
    public class ParamChangeEventArgs : EventArgs
    {
        public ParamChangeEventArgs(object param)
        {
            Param = param;
        }

        public object Param { get; }
    }
}
