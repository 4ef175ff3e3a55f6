/*
 * A get-only view of a navigation item: integer Id and ParentId, a NodeType, label, icon resource
 * id, status and flags.
 */
namespace Selmenex.Commons.Data {
  public interface INavigationNode {
    string EndpointId { get; }
    NodeType Type { get; }
    int Id { get; }
    int ParentId { get; }
    string Label { get; }
    int IconResourceId { get; }
    bool Secured { get; }
    string Status { get; }
    bool Controllable { get; }
  }
}
