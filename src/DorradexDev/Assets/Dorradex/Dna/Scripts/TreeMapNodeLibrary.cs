/*
 * An asset that maps room types to tree node data; the lookup scans the list in order and returns
 * the first entry whose roomType matches.
 */
using System.Collections.Generic;
using Dorradex.Managers;
using UnityEngine;

[CreateAssetMenu(fileName = "TreeMapNodeLibrary", menuName = "Deflector/TreeMapNodeLibrary", order = 5)]
public class TreeMapNodeLibrary : ScriptableObject
{
   
   
   public List<TreeNodeTypeData> roomNodeTypes; 
   
   /// <summary>
   /// Returns the tree node data corresponding to the given room
   /// </summary>
   public TreeNodeTypeData ReturnTreeNodeTypeData(RoomType room)
   {
      foreach (var roomNodeType in roomNodeTypes)
      {
         if (roomNodeType.roomType == room)
            return roomNodeType;
      }
      
      // An unknown room type is logged and falls back to the first entry, so an empty list makes
      // the indexing below throw.
      Debug.Log("TreeNodeTypeData not found for room = " + room);
      return roomNodeTypes[0];
   }
}
