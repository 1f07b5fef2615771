// Stand-in for the maker's framework interface Lanlavik.ComponentModel.IObjectDescription<T>: describes an object that
// context owners provide, its scope and how it is made (ObjectDescription<T> is the usual one).
using System;

namespace Lanlavik.ComponentModel
{
    public interface IObjectDescription<out T> where T : class
    {
        ObjectScope Scope { get; }

        Func<T> Factory { get; }
    }
}
