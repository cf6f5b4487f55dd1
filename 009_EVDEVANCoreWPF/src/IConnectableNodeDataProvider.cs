namespace EVDEVAN.Core.WPF
{
  /// <summary>
  /// Bauplan für ein DataObjekt, welches in einem ConnectableNode verwendet werden kann
  /// </summary>
  public interface IConnectableNodeDataProvider
  {
    /// <summary>
    /// enthält immer ein Refernce, auf den Knoten, in dem dieses DataObjekt verwendet wird. Wird dieser Knoten gelöscht,
    /// ist die Referenzierung automatisch null, deshalb braucht das händische Setzen auf null im Destruction-Code des Knoten nicht vorgenommen werden.
    /// </summary>
    ConnectableNode HoldingNode { get; set; }

  }
}
