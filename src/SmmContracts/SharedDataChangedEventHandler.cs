using System;

namespace Ellemex.Framework.SmmContracts
{
    /// <summary>
    /// Called when another instance changed shared data.
    /// </summary>
    public delegate void SharedDataChangedEventHandler(object sender, EventArgs e);
}
