/*
 * Stores the map of areas as a ScriptableObject asset. Each node holds an area name, an editor
 * rectangle, a GUID and the GUIDs of the nodes it depends on, and the lookups resolve area names
 * and dependency GUIDs to nodes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JalneNix
{
    [CreateAssetMenu(fileName = "New AreaLayout", menuName = "JalneNix/AreaLayout")]
    public class AreaLayout : ScriptableObject
    {
        [SerializeField]
        public List<AreaLayoutNode> Areas = new List<AreaLayoutNode>();

        public IEnumerable<AreaLayoutNode> GetAllAreaDependingOn(AreaLayoutNode Node)
        {
            // This returns the nodes that this node lists in Dependencies; First throws if a GUID
            // has no matching node, and because the query is lazy, that happens only when the
            // result is enumerated.
            return Node.Dependencies.Select(d => Areas.First(a => a.NodeGuid == d));
        }

        public IEnumerable<AreaLayoutNode> GetAllAreaDependingOn(string Node)
        {
            // An unknown area name gives an empty sequence instead of an exception.
            var area = Areas.FirstOrDefault(x => x.AreaName == Node);
            if (area != null)
                return GetAllAreaDependingOn(area);
            return Enumerable.Empty<AreaLayoutNode>();
        }

        public AreaLayoutNode GetAreaLayoutNode(string Node)
        {
            return Areas.FirstOrDefault(x => x.AreaName == Node);
        }
    }

    [System.Serializable]
    public class AreaLayoutNode
    {
        [SerializeField]
        public string AreaName;
        [SerializeField]
        public Rect NodeRect;
        [SerializeField]
        public string NodeGuid;
        [SerializeField]
        public string[] Dependencies = new string[0];
    }
}
