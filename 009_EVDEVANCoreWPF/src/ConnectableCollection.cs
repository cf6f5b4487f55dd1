/*
 * Keyed collection of ConnectableNode items. Lookups use each node's NodeKey, and ToArray copies
 * the items out in index order.
 */
using System.Collections.ObjectModel;

namespace EVDEVAN.Core.WPF
{
  public class ConnectableCollection : KeyedCollection<string, ConnectableNode>
  {
    // Constructor
    static ConnectableCollection()
    {
    }
    public ConnectableCollection()
    {
    }
    /// <summary>
    /// The key is read from NodeKey, and KeyedCollection rejects a second item whose key is already
    /// present.
    /// </summary>
    protected override string GetKeyForItem(ConnectableNode item)
    {
      return item.NodeKey;
    }

    // One Time Public Methods
    public ConnectableNode[] ToArray()
    {
      ConnectableNode[] connectableNodes = new ConnectableNode[Count];
      CopyTo(connectableNodes, 0);
      return connectableNodes;
    }
  }
}
