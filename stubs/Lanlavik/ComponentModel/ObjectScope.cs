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
        Application = 2,
        /// <summary>One object for the user's session (the application, on a client).</summary>
        Session = 3,
        /// <summary>One object for the whole application, shared by all its owners.</summary>
        Global = 4,
        /// <summary>One object per view (per context owner).</summary>
        View = 5,
        /// <summary>One object per context owner.</summary>
        Local = 6,
        /// <summary>One object per context owner.</summary>
        Instance = 7,
        /// <summary>One object per module (per context owner).</summary>
        Module = 8,
        /// <summary>One object per view (per context owner).</summary>
        PerViewScope = 9,
        /// <summary>One object for the workstation (the application).</summary>
        Workstation = 10
    }
}
