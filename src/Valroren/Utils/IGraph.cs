/*
 * Graph contract: node count and edge weight between two node indices.
 */
namespace Valroren.Utils
{
    public interface IGraph
    {
        int GetNumberOfNodes();

        float GetEdgeWeight(int fromNode, int toNode);
    }
}
