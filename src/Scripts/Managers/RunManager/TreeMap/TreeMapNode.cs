/*
 * A map node component that holds its room type, reward, anomaly flag and links to other nodes,
 * and draws one LineRenderer per link. With ExecuteAlways, Update also runs in the editor. Awake
 * and OnEnable set UPDATE_LINES true outside play mode and false in play mode, so lines follow
 * moved nodes while editing and stay fixed during play. SetNodeType copies the color and icon for
 * the room type into the TreeMapNodeContent, and SetNodeInvisible overrides them with a
 * placeholder look. TeleportToRoom passes roomType, hasAnomaly and rewardType on to the world
 * manager.
 */
using UnityEngine;
using Dorradex.Managers;
using System.Collections.Generic;
using Localization;
using TMPro;
using MoreMountains.Feedbacks;

[ExecuteAlways]
public class TreeMapNode : MonoBehaviour
{
    //Node connections
    [Header("NODES")]
    [SerializeField]
    private List<TreeMapNode> connectedNodes;
    [SerializeField]
    private bool completed;
    [SerializeField]
    private int nodeId;

    //Node state
    [Header("ROOM")]
    [SerializeField]
    private RoomType roomType;
    [SerializeField]
    private RewardItemType rewardType;
    [SerializeField]
    private bool hasAnomaly;

    private bool visible = true;


    //Connections
    [Header("CONNECTIONS")]
    [SerializeField]
    private bool UPDATE_LINES = true;
    [SerializeField]
    private List<LineRenderer> connectionLines;
    [SerializeField]
    private LineRenderer referenceLine;

    [SerializeField]
    private TreeMapNodeContent content;
    private bool decisionNode = false;

    private void Awake()
    {
        // Reset on both Awake and OnEnable, so any serialized value is replaced by the current
        // play state each time the component is enabled.
        UPDATE_LINES = !Application.isPlaying;
    }

    private void OnEnable()
    {
        UPDATE_LINES = !Application.isPlaying;
    }

    private void Update()
    {
        //Check if the scripts needs to update the connection graph is changed in editor
        if (UPDATE_LINES)
            UpdateLines();
    }

    //INTERACTION
    public void TeleportToRoom()
    {
        // The anomaly flag is set on the chosen room before the teleport call, so the room already
        // carries it when it is handed to the world manager.
        RoomController selected = WorldManager.Instance.GetRandomRoom(roomType);

        selected.SetAnomaly(hasAnomaly);
        WorldManager.Instance.TeleportToRoom(selected, rewardType, false);
    }

    //ANCHOR AND NODE CONSTRUCTION
    public void SetNodeType(RoomType roomType)
    {
        this.roomType = roomType;

        //First, get changes in colors and icon
        TreeNodeTypeData treeNode = RunManager.Instance.GetTreeMapNodeLibrary().ReturnTreeNodeTypeData(roomType);
        content.background.color = treeNode.color;
        content.icon.sprite = treeNode.nodeImage;
    }

    //Sets the reward item type of this node
    public void SetReward(RewardItemType reward)
    {
        // None is ignored, so the node keeps its previous reward instead of being cleared.
        if (reward == RewardItemType.None)
            return;

        rewardType = reward;
    }

    //Creates and initializes the lines
    private void InitializeLines()
    {
        // Lines are appended, and line i is then addressed as connectionLines[i]. The list must be
        // empty first so that line i pairs with connected node i, which is why UpdateLines calls
        // ClearLines before this.
        if (connectedNodes.Count == 0)
            return;

        for (int i = 0; i < connectedNodes.Count; i++)
        {
            LineRenderer newLine = Instantiate(referenceLine, transform);
            connectionLines.Add(newLine);

            //Set from this to the other
            connectionLines[i].SetPosition(0, this.transform.position);
            connectionLines[i].SetPosition(1, connectedNodes[i].transform.position);

            // Links to completed nodes are drawn green. All other links keep the reference line's
            // colors.
            if (connectedNodes[i].completed)
            {
                connectionLines[i].startColor = new Color32(0, 255, 0, 255);
                connectionLines[i].endColor = new Color32(0, 255, 0, 255);
            }
        }
    }

    //Destroys all the connections
    private void ClearLines()
    {
        if (connectionLines.Count <= 0)
            return;

        for (int i = 0; i < connectionLines.Count; i++)
        {
            // DestroyImmediate is used because this runs in edit mode, where Unity does not allow
            // the deferred Destroy.
            DestroyImmediate(connectionLines[i].gameObject);
        }
        connectionLines.Clear();
    }

    //Updates the connection lines
    private void UpdateLines()
    {
        //If the connection list changes, the lines are destroyed and created again
        if (connectedNodes.Count != connectionLines.Count)
        {
            // A count mismatch rebuilds every line, for example 3 connected nodes but 2 lines
            // after a link is added in the inspector. Equal counts only refresh the endpoints
            // below.
            ClearLines();
            InitializeLines();
        }

        //Exit if lines arrays is empty
        if (connectionLines.Count == 0)
            return;

        // Endpoints follow the nodes on every refresh, but colors are only set when lines are
        // created. A node marked completed later keeps its old line color until the counts differ
        // and the lines are rebuilt.
        for (int i = 0; i < connectedNodes.Count; i++)
        {
            connectionLines[i].SetPosition(0, this.transform.position);
            connectionLines[i].SetPosition(1, connectedNodes[i].transform.position);
        }
    }

    public RewardItemType GetReward() { return rewardType; }
    public RoomType GetRoomType() { return roomType; }

    public SpriteRenderer GetBackground() { return content.background; }
    public SpriteRenderer GetIcon() { return content.icon; }
    public SpriteRenderer GetBorder() { return content.border; }
    public ParticleSystem GetSelectedPS() { return content.selectedPS; }
    public MMFeedbacks GetAvailableFeedback() { return content.availableFeedback; }
    /// <summary>
    /// Returns the live list, so a caller that adds or removes entries changes the count check in
    /// UpdateLines.
    /// </summary>
    public List<LineRenderer> GetLines() { return connectionLines; }

    public void SetAnomaly(bool state)
    {
        hasAnomaly = state;

        // Only turns the marker on. Passing false clears the flag but leaves the marker in
        // whatever state it was.
        if (state)
            content.anomalyRoot.SetActive(true);
    }

    /// <summary>
    /// There is no matching reset, so once set the node stays a decision node.
    /// </summary>
    public void SetNodeAsDecisive() { decisionNode = true; }
    public bool IsDecisionNode() { return decisionNode; }

    public bool HasAnomaly() { return hasAnomaly; }

    public void SetNodeInvisible()
    {
        visible = false;

        // Only the visuals change. roomType, rewardType and hasAnomaly are kept, so TeleportToRoom
        // still uses the real values.
        content.background.color = Color.white;
        content.icon.sprite = content.invisibleIcon;

        content.anomalyRoot.SetActive(false);
    }

    public bool IsNodeVisible() { return visible; }
    public int GetId() {  return nodeId; }
    public List<TreeMapNode> GetConnectedNodes() { return connectedNodes; }
}
