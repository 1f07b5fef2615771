// Stand-in for the maker's framework enum Lanlavik.ComponentModel.ObjectScope: how long an object described by an
// ObjectDescription lives.
namespace Lanlavik.ComponentModel
{
    public enum ObjectScope
    {
        /// <summary>One object per context owner.</summary>
        Context = 0,
        /// <summary>One object per startup manager (a context owner of the start).</summary>
        StartupManager = 1,
        /// <summary>One object for the whole application.</summary>
        Application = 2
    }
}
