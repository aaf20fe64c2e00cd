/*
 * Event carrying both the previously selected tree map node and the newly selected one.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnTreeMapNodeSelected : Dorradex.Managers.Event
{
    public TreeMapNode OldNode;
    public TreeMapNode NodeSelected;

    public OnTreeMapNodeSelected(TreeMapNode oldNode, TreeMapNode nodeSelected)
    {
        OldNode = oldNode;
        NodeSelected = nodeSelected;
    }
}
