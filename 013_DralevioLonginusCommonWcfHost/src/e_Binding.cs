using System;


namespace Dralevio.Longinus.Common.WcfHost {
  /// <summary>
  /// Type of bindings supported by Wcf hosts and services
  /// </summary>
  [Flags]
  public enum e_Binding {
    /// <summary>
    /// No bindings
    /// </summary>
    None = 0b0000,
    /// <summary>
    /// Http bindings (incl. basic and web http bindings)
    /// </summary>
    Http = 0b0001,
    /// <summary>
    /// Net named pipe bindings.
    /// </summary>
    NetNamedPipe = 0b0100,
    /// <summary>
    /// All binding
    /// </summary>
    All = ~0,
  }
}
