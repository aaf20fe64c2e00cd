/*
 * Builds and runs the per-world node map that a run is navigated through, choosing room types,
 * rewards, anomalies and hidden nodes for each node and then letting the player move along node
 * connections. When a world is loaded, the matching WorldTree entry becomes currentWorld, and the
 * map is either rebuilt from save data or generated fresh. Fresh generation fills free nodes in a
 * fixed order, and plain Cells rooms take whatever is left. The current node and its connected
 * nodes (availableNodes) limit which node can be picked by mouse click or controller Submit.
 * Picking a node publishes OnTreeMapNodeSelected, moves the cursor and teleports to the room. Node
 * types, rewards, anomaly and visibility state are written into save data and read back by list
 * index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal.Internal;
using UnityEngine.InputSystem;
using System.Linq;

namespace Dorradex.Managers
{
    public class TreeMapManager : MonoBehaviour
    {
        /// <summary>
        /// Groups nodes so that shop/camp, Mutation and Attribute rooms can be spread out, at most
        /// one of each kind per cluster per pass.
        /// </summary>
        [System.Serializable]
        private struct NodeCluster
        {
            public List<TreeMapNode> nodes;
        }

        [System.Serializable]
        public struct TreeMapIcons
        {
            public Sprite combatSprite;
            public Sprite eliteCombatSprite;
            public Sprite challengeSprite;
            public Sprite shopSprite;
            public Sprite questSprite;
            public Sprite bossSprite;
        }

        /// <summary>
        /// Scene setup for one world: its map object, the start node, the nodes that can hold the
        /// first-world safe point, and its clusters in order.
        /// </summary>
        [System.Serializable]
        private struct WorldTree
        {
            public World world;
            public GameObject worldTree;

            public TreeMapNode firstNode;
            public List<TreeMapNode> initialSafePoint;
            public List<NodeCluster> nodeClusters;
        }

        [SerializeField]
        private List<WorldTree> worlds;
        /// <summary>
        /// Copied out of worlds in OnWorldLoaded; every generation and save step reads firstNode,
        /// initialSafePoint and nodeClusters from this copy.
        /// </summary>
        private WorldTree currentWorld;

        [Header("TREE COMPONENTS")]
        [SerializeField]
        private TreeCamera treeCamera;
        [SerializeField]
        private GameObject treeMapRoot;
        [SerializeField]
        private GameObject playerCursor;

        [Header("TREE PROPERTIES")]
        [SerializeField]
        private Vector3 cursorOffset;

        [Header("LINES COLORS")]
        [SerializeField]
        private Color completedColor;

        private InputManager inputManager;

        /// <summary>
        /// Every TreeMapNode under firstNode's parent, in GetComponentsInChildren order; save and
        /// load line up with this order by index.
        /// </summary>
        private List<TreeMapNode> nodes;
        /// <summary>
        /// Connections of currentNode; only these can be selected, and an empty list means the
        /// player is in the last room.
        /// </summary>
        private List<TreeMapNode> availableNodes;
        private TreeMapNode currentNode;
        private TreeMapNode highlightedNode;

        /// <summary>
        /// Only ever written, by GoEverywhereSetup.
        /// </summary>
        private bool waitToSelectNode;
        /// <summary>
        /// Set when a node is chosen so that Update ignores input until ActivateTreeMap resets it.
        /// </summary>
        private bool nodeSelected;
        /// <summary>
        /// Latch that lets one stick push move the highlight only one step; it clears only when the
        /// vertical axis reads exactly zero.
        /// </summary>
        private bool movingWithController;

        private IEventBus eventBus;

        /// <summary>
        /// Room type placed in the current cluster pair; flipped between Shop and Golden while
        /// clusters are filled.
        /// </summary>
        private RoomType campOrShop;

        // Rivers of Anomaly related stuff
        bool anomaliesInBoss = false;
        /// <summary>
        /// Extra anomalies added on top of the progression value; it grows through
        /// IncreaseAnomalies and is only read during fresh generation.
        /// </summary>
        int anomaliesInc = 0;
        int invisibleNodesPerc = 0;

        /// <summary>
        /// Cleared while a dialog is running so that SelectNode cannot start a move.
        /// </summary>
        bool canGoToNode = true;
        private AudioEntity audioEntity;
        private const string HighlightedSound = "highlightNode";

        /// <summary>
        /// Subscribes to the bus before any world load, so OnWorldLoaded can set up the map.
        /// </summary>
        void Awake()
        {
            eventBus = AppController.Instance.GetEventManager();
            eventBus.Subscribe<OnInputChanged>(OnInputChanged);
            eventBus.Subscribe<OnInputMapSwitched>(OnInputMapSwitched);
            eventBus.Subscribe<OnWorldLoaded>(OnWorldLoaded);
            eventBus.Subscribe<OnWorldUnloaded>(OnWorldUnloaded);
            eventBus.Subscribe<OnTreeMapActivated>(OnTreeMapActivated);
            eventBus.Subscribe<OnTreeMapNodeSelected>(OnTreeMapNodeSelected);
            eventBus.Subscribe<OnRunCompleted>(OnRunCompleted);
            eventBus.Subscribe<OnDialogTriggered>(OnDialogTriggered);
            eventBus.Subscribe<OnDialogFinished>(OnDialogFinished);
            inputManager = AppController.Instance.GetInputManager();
            audioEntity = this.GetComponent<AudioEntity>();
        }

        // Update is called once per frame
        void Update()
        {
            //If Pause menu is active, disable node selection logic
            if (RunManager.Instance.GetUIManager().GetPauseUI().IsActive() || !treeMapRoot.activeSelf || nodeSelected)
            {
                // No hover or stick handling while paused, while the map is hidden, or after a
                // node has been picked.
                return;
            }

            if(!AppController.Instance.GetInputManager().UsingController())
            {
                // Mouse mode re-highlights on hover every frame and selects on left click.
                CheckMouseRaycast();
            }
            else
            {
                // Down means a larger node id (GoNodeBelow), up a smaller one; 0.8 keeps small
                // stick drift from moving the highlight.
                if (inputManager.GetInputMap("Menu").FindAction("Movement").ReadValue<Vector2>().y < -0.8f && !movingWithController)
                {
                    GoNodeBelow();
                }
                else if (inputManager.GetInputMap("Menu").FindAction("Movement").ReadValue<Vector2>().y > 0.8f && !movingWithController)
                {
                    GoNodeAbove();
                }
                else if(inputManager.GetInputMap("Menu").FindAction("Movement").ReadValue<Vector2>().y == 0)
                {
                    movingWithController = false;
                }
            }
        }

        /// <summary>
        /// Unsubscribes everything Awake subscribed, and also the Submit handler that
        /// ActivateTreeMap may have left attached.
        /// </summary>
        private void OnDestroy()
        {
            //This can make build crash if performed at quit
            if(AppController.Instance == null)
            {
                return;
            }
            inputManager.GetInputMap("Menu").FindAction("Submit").performed -= SelectNodeWithController;

            eventBus.Unsubscribe<OnTreeMapNodeSelected>(OnTreeMapNodeSelected);
            eventBus.Unsubscribe<OnInputChanged>(OnInputChanged);
            eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
            eventBus.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
            eventBus.Unsubscribe<OnWorldUnloaded>(OnWorldUnloaded);
            eventBus.Unsubscribe<OnDialogTriggered>(OnDialogTriggered);
            eventBus.Unsubscribe<OnDialogFinished>(OnDialogFinished);
            eventBus.Unsubscribe<OnInputMapSwitched>(OnInputMapSwitched);
            eventBus.Unsubscribe<OnTreeMapActivated>(OnTreeMapActivated);
        }

        /// <summary>
        /// Fresh generation. Every step after the Initial node only fills nodes still at
        /// RoomType.None, so the order of the blocks below sets which room types win when nodes run
        /// short.
        /// </summary>
        private void InitializeTreeNodes()
        {
            nodes = new List<TreeMapNode>();
            ProgressionManager progressionManager = AppController.Instance.GetProgressionManager();

            // Float Range includes both ends; values of 0.5 and above start with Shop, the rest
            // with Golden.
            campOrShop = UnityEngine.Random.Range(0f, 1f) >= 0.5f ? RoomType.Shop : RoomType.Golden;

            currentNode = currentWorld.firstNode;
            // Only the start node's connections are selectable at first.
            availableNodes = currentWorld.firstNode.GetConnectedNodes();
            int worldCompleted = RunManager.Instance.GetWorldsCompleted();

            currentNode.SetNodeType(RoomType.Initial);

            // Gathers every map node of this world, then marks as decisive each child of a node
            // that branches; for example, a node with three connections makes all three children
            // decision nodes.
            TreeMapNode[] childrenNodes = currentNode.transform.parent.GetComponentsInChildren<TreeMapNode>();
            foreach (TreeMapNode node in childrenNodes)
            {
                nodes.Add(node);
                if(node.GetConnectedNodes().Count > 1)
                {
                    foreach(TreeMapNode node2 in node.GetConnectedNodes())
                    {
                        node2.SetNodeAsDecisive();
                    }
                }
            }

            //If we are in Tutorial or every world is completed just distribute normal cells in all the rooms
            if (AppController.Instance.GetProgressionManager().GetGameStage() == GameStage.Tutorial || worldCompleted >= 3 || AppController.Instance.GetGameMode() == GameMode.BossRush)
            {
                // Tutorial, three or more completed worlds, and BossRush all skip the special
                // rooms, so each node keeps its preset type and gets the reward matching that
                // type.
                foreach (TreeMapNode node in nodes)
                {
                    node.SetNodeType(node.GetRoomType());
                    node.SetReward(GetRewardBasedOnRoomType(node.GetRoomType()));
                }
            }
            else
            {
                // Safe room logic
                if (worldCompleted == 0)
                {                    
                    // Only in the first world is one safe point placed, chosen at random from the
                    // configured candidates.
                    currentWorld.initialSafePoint[UnityEngine.Random.Range(0, currentWorld.initialSafePoint.Count)].SetNodeType(RoomType.SafePoint);
                }              

                //Distribute camps and shops alternately among the clusters
                for (int i = worldCompleted == 0 ? 2 : 0 ; i < currentWorld.nodeClusters.Count; i++)
                {

                    if(i != 0 && i % 2 != 0)
                    {
                        campOrShop = campOrShop == RoomType.Shop ? RoomType.Golden : RoomType.Shop;
                    }

                    PickFreeNodeFromCluster(currentWorld.nodeClusters[i], true).SetNodeType(campOrShop);

                }
              
                //Force a Mutation nodes
                for (int i = 0; i < currentWorld.nodeClusters.Count; i += 2)
                {
                    // With int arguments Range(i, i + 1) returns i, so each even-indexed cluster
                    // (0, 2, 4, ...) gets one decisive Mutation node, which is also marked as an
                    // anomaly.
                    TreeMapNode nodeToSet = PickFreeNodeFromCluster(currentWorld.nodeClusters[UnityEngine.Random.Range(i, i + 1)], true);
                    nodeToSet.SetNodeType(RoomType.Mutation);
                    nodeToSet.SetAnomaly(true);
                }

                //Force an Attribute node in every cluster
                for (int i = 0; i < currentWorld.nodeClusters.Count; i++)
                {
                    // Each cluster gets one anomaly Attribute node; decision nodes are preferred,
                    // as with camps and Mutation rooms.
                    TreeMapNode nodeToSet = PickFreeNodeFromCluster(currentWorld.nodeClusters[i], true);
                    nodeToSet.SetNodeType(RoomType.Attribute);
                    nodeToSet.SetAnomaly(true);
                }

                //Distribute Survival nodes randomly
                List<TreeMapNode> tempListNodes = GetListOfFreeNodesRandomized();
                if (tempListNodes != null)
                {
                    for (int i = 0; i < progressionManager.GetTreeMapValuesOnCurrentWorld("survival"); i++)
                    {
                        tempListNodes[i].SetNodeType(RoomType.Survival);
                    }
                }

                // DNA upgrade node HP
                if (progressionManager.GetDnaUpgrades().IsUnlocked(32) && UnityEngine.Random.Range(0, 100) <= progressionManager.GetDnaUpgrades().GetValue(32))
                {
                    tempListNodes = GetListOfFreeNodesRandomized();
                    tempListNodes[0].SetNodeType(RoomType.HealthShop);
                }

                // DNA upgrade node Nest
                if (worldCompleted >= 1 && progressionManager.GetDnaUpgrades().IsUnlocked(33) && UnityEngine.Random.Range(0, 100) <= progressionManager.GetDnaUpgrades().GetValue(33))
                {
                    tempListNodes = GetListOfFreeNodesRandomized();
                    tempListNodes[0].SetNodeType(RoomType.Nest);
                }

                //Update anomalies with DNA
                tempListNodes = GetListOfFreeNodesRandomized();
                if (tempListNodes != null)
                {
                    for (int i = 0; i < (progressionManager.GetTreeMapValuesOnCurrentWorld("additionalAnomalies")) + anomaliesInc; i++)
                    {
                        tempListNodes[i].SetAnomaly(true);
                    }
                }

                //Remaining nodes without type will be get a normal cell room
                foreach (TreeMapNode node in nodes)
                {
                    if (node.GetRoomType() == RoomType.None)
                    {
                        node.SetNodeType(RoomType.Cells);
                    }
                    else
                    {
                        node.SetNodeType(node.GetRoomType());
                    }


                    if (anomaliesInBoss && node.GetRoomType() == RoomType.Boss)
                    {
                        node.SetAnomaly(true);
                    }
                    else if (anomaliesInBoss && node.GetRoomType() == RoomType.Miniboss)
                    {
                        node.SetAnomaly(true);
                    }

                    node.SetReward(GetRewardBasedOnRoomType(node.GetRoomType()));
                }


                // Percentage of all nodes to hide, rounded to nearest; for example 20 nodes at 15
                // percent gives 3, and at 0 percent none.
                int nodeCount = Mathf.RoundToInt(nodes.Count * invisibleNodesPerc * 0.01f);


                // The shuffle runs on a copy so the order of nodes, which saving depends on, stays
                // the same.
                List<TreeMapNode> tempTreeNodes = nodes.ToList<TreeMapNode>();
                tempTreeNodes.Shuffle();
                for (int i = 0; i < nodeCount; i++)
                {
                    tempTreeNodes[i].SetNodeInvisible();
                }
            }
        }

        /// <summary>
        /// Returns a random empty node from the cluster. When mustBeDecision is set and the cluster
        /// has an empty decision node, only those are picked from; otherwise any empty node is
        /// picked. Returns null if every node in the cluster already has a type.
        /// </summary>
        private TreeMapNode PickFreeNodeFromCluster(NodeCluster cluster, bool mustBeDecision = false)
        {
            List<TreeMapNode> clusterFreeNodes = new List<TreeMapNode>();
            List<TreeMapNode> clusterDecisiveNodes = new List<TreeMapNode>();

            foreach (TreeMapNode node in cluster.nodes)
            {
                if(node.GetRoomType() == RoomType.None)
                {
                    clusterFreeNodes.Add(node);
                    if(node.IsDecisionNode())
                    {
                        clusterDecisiveNodes.Add(node);
                    } 
                }
            }
            

            if (mustBeDecision && clusterDecisiveNodes.Count > 0)
            {           
                clusterDecisiveNodes.Shuffle();
                return clusterDecisiveNodes[0];

            }else if(clusterFreeNodes.Count > 0)
            {
                clusterFreeNodes.Shuffle();
                return clusterFreeNodes[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns all nodes of the map still at RoomType.None in random order, or null when there
        /// are none.
        /// </summary>
        private List<TreeMapNode> GetListOfFreeNodesRandomized()
        {
            List<TreeMapNode> _list = new List<TreeMapNode>();
            foreach (TreeMapNode node in nodes)
            {
                if(node.GetRoomType() == RoomType.None)
                {
                    _list.Add(node);
                }
            }

            if(_list.Count > 0)
            {
                _list.Shuffle();
                return _list;
            }
            else
            {
                return null;
            }
            
        }

        /// <summary>
        /// Builds a new list holding the same node references in the same order.
        /// </summary>
        private List<TreeMapNode> CopyTreeMapNodeList(List<TreeMapNode> listToCopy)
        {
            List<TreeMapNode> _list = new List<TreeMapNode>();
            foreach (TreeMapNode node in listToCopy)
            {
                _list.Add(node);
            }
            return _list;
        }

        /// <summary>
        /// Maps a room type to the reward it gives. Shop-like rooms and the start room give none,
        /// and room types without a case, such as SafePoint, also give none. Miniboss rooms give
        /// Evolution in the first two worlds and Mutation once two worlds are completed.
        /// </summary>
        private RewardItemType GetRewardBasedOnRoomType(RoomType type)
        {
            switch(type)
            {
                case RoomType.Shop:
                case RoomType.Golden:
                case RoomType.HealthShop:
                case RoomType.Nest:
                case RoomType.Initial:
                    return RewardItemType.None;
                case RoomType.Cells:
                    return RewardItemType.Cells;
                case RoomType.Mutation:
                    return RewardItemType.Mutation;
                case RoomType.Attribute:
                    return RewardItemType.Attribute;
                case RoomType.Survival:
                    return RewardItemType.MutationUpgrade;
                case RoomType.Miniboss:
                    return RunManager.Instance.GetWorldsCompleted() >= 2 ? RewardItemType.Mutation : RewardItemType.Evolution;
                case RoomType.Boss:
                    return RewardItemType.Nucleolus;
                default:
                    return RewardItemType.None;
            }
        }

        /// <summary>
        /// Showing the map publishes OnTreeMapActivated, which this class also handles through
        /// UpdateTreeMapUI. It then attaches the controller Submit handler and highlights the
        /// available node with the lowest id. Hiding the map removes that handler, so Submit does
        /// nothing while the map is closed.
        /// </summary>
        public void ActivateTreeMap(bool newState)
        {
            treeMapRoot.SetActive(newState);
            nodeSelected = false;
            if(newState)
            {
                eventBus.Publish(new OnTreeMapActivated());
                inputManager.GetInputMap("Menu").FindAction("Submit").performed += SelectNodeWithController;
                HighlightFirstNode();

            }
            else
            {
                inputManager.GetInputMap("Menu").FindAction("Submit").performed -= SelectNodeWithController;
                eventBus.Publish(new OnTreeMapDeactivated());
            }
        }

        /// <summary>
        /// Counts the steps from node to a node with no connections, always following the first
        /// connection; a node with none returns the length passed in unchanged.
        /// </summary>
        private int RecursiveLength(TreeMapNode node, int length)
        {
            if (node.GetConnectedNodes().Count != 0)
            {
                length++;
                length = RecursiveLength(node.GetConnectedNodes()[0], length);
            }
            return length;
        }

        /// <summary>
        /// Does nothing if newNode is already highlighted, so the sound plays only when the
        /// highlight changes. Hidden nodes light up but show no type pop-up.
        /// </summary>
        private void HighlightNode(TreeMapNode newNode)
        {
            if(highlightedNode != newNode)
            {

                PopUpsUIController popUpUI = RunManager.Instance.GetUIManager().GetPopUpsUI();

                audioEntity.Play(HighlightedSound);

                RemoveHighlightFromNodes();
                highlightedNode = newNode;

                if (newNode.IsNodeVisible())
                {
                    popUpUI.SetNodeTypePopUp(true, newNode.HasAnomaly(), newNode.GetRoomType());
                }

                if (!newNode.GetSelectedPS().isPlaying)
                {
                    newNode.GetSelectedPS().Play();
                }
                
            }
            
        }

        /// <summary>
        /// Stops and clears the selection particles on every node and hides the pop-up; the
        /// arguments passed to the pop-up only matter when it is shown.
        /// </summary>
        private void RemoveHighlightFromNodes()
        {
            for(int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].GetSelectedPS().isPlaying)
                {
                    nodes[i].GetSelectedPS().Stop();
                    nodes[i].GetSelectedPS().Clear();
                }
            }
            RunManager.Instance.GetUIManager().GetPopUpsUI().SetNodeTypePopUp(false, false, RoomType.Cells);
            highlightedNode = null;
        }

        /// <summary>
        /// Picks the available node with the smallest id, so controller navigation starts at the
        /// top. availableNodes must not be empty, since index 0 is read before the loop.
        /// </summary>
        private void HighlightFirstNode()
        {
            int minId = availableNodes[0].GetId();
            int nodeIndex = 0;
            for (int i = 1; i < availableNodes.Count; i++)
            {
                if(availableNodes[i].GetId() < minId)
                {
                    minId = availableNodes[i].GetId();
                    nodeIndex = i;
                }
            }
            HighlightNode(availableNodes[nodeIndex]);
        }

        /// <summary>
        /// A move happens only when the node is one of the current node's connections and no dialog
        /// is running.
        /// </summary>
        private void SelectNode(TreeMapNode newNode)
        {
            if(newNode != null)
            {
                bool isNewNodeAnAvailableNode = false;
                for (int i = 0; i < availableNodes.Count; i++)
                {
                    if (newNode == availableNodes[i])
                    {
                        isNewNodeAnAvailableNode = true;
                    }
                }
                if (canGoToNode & isNewNodeAnAvailableNode)
                {
                    eventBus.Publish(new OnCutsceneStarted());
                    // The event carries the old currentNode, so it must be published before
                    // currentNode is reassigned; the handler recolors the lines going out of that
                    // old node.
                    eventBus.Publish(new OnTreeMapNodeSelected(currentNode, newNode));
                    nodeSelected = true;
                    currentNode = newNode;
                    // From here on the new node's connections are the only valid targets, until
                    // the next selection.
                    availableNodes = newNode.GetConnectedNodes();
                    RemoveHighlightFromNodes();
                    TravelToNode(newNode);
                }
            }            
        }

        private void TravelToNode(TreeMapNode newNode)
        {
            MovePlayerCursor(newNode);

            newNode.TeleportToRoom();

        }

        private void GoEverywhereSetup()
        {            
            waitToSelectNode = false;
        }

        /// <summary>
        /// Marks the current node as completed, then moves the available borders and feedback from
        /// every node to just the current node's connections, and turns all its outgoing lines the
        /// completed color.
        /// </summary>
        private void UpdateTreeMapUI()
        {
            currentNode.GetBackground().color = completedColor;

            for (int i = 0; i < nodes.Count; i++)
            {
                nodes[i].GetBorder().enabled = false;
            }

            List<TreeMapNode> nodeConnected = currentNode.GetConnectedNodes();
            for (int i = 0; i < nodeConnected.Count; i++)
            {
                nodeConnected[i].GetBorder().enabled = true;
                nodeConnected[i].GetAvailableFeedback().PlayFeedbacks();
                
            }

            if (currentNode.GetLines().Count > 0)
            {
                List<LineRenderer> lines = currentNode.GetLines();
                for(int i = 0; i < lines.Count; i++)
                {
                    lines[i].startColor = completedColor;
                    lines[i].endColor = completedColor;
                }
                
            }
        }

        private void MovePlayerCursor(TreeMapNode newNode)
        {
            Vector3 newPosition = newNode.transform.position;
            newPosition += cursorOffset;
            playerCursor.transform.position = newPosition;
        }

        private void CheckMouseRaycast()
        {
            RaycastHit hit;
            // Only colliders on the Menu Mouse Raycast layer within 100 units count; a miss clears
            // the highlight.
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hit, 100, LayerMask.GetMask("Menu Mouse Raycast")))
            {
                HighlightNode(hit.collider.gameObject.GetComponent<TreeMapNode>());
                if (Input.GetMouseButtonDown(0))
                {
                    SelectNode(hit.collider.gameObject.GetComponent<TreeMapNode>());
                }
            }
            else
            {
                RemoveHighlightFromNodes();
            }
        }

        /// <summary>
        /// Runs when Submit is pressed on the controller; it selects whatever is highlighted, and
        /// SelectNode ignores a null highlight.
        /// </summary>
        private void SelectNodeWithController (InputAction.CallbackContext context)
        {
            if(RunManager.Instance.GetUIManager().GetPauseUI().IsActive())
            {
                return;
            }
            if(context.performed)
            {
                SelectNode(highlightedNode);
            }
        }

        /// <summary>
        /// Moves the highlight to the available node whose id is one less than the highlighted one;
        /// with no such node the highlight and latch stay as they are. highlightedNode must be set.
        /// </summary>
        private void GoNodeAbove()
        {
            for(int i = 0; i < availableNodes.Count; i++)
            {
                if(availableNodes[i].GetId() == highlightedNode.GetId() - 1)
                {
                    HighlightNode(availableNodes[i]);
                    movingWithController = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Same as GoNodeAbove with the id one greater.
        /// </summary>
        private void GoNodeBelow()
        {
            for (int i = 0; i < availableNodes.Count; i++)
            {
                if (availableNodes[i].GetId() == highlightedNode.GetId() + 1)
                {
                    HighlightNode(availableNodes[i]);
                    movingWithController = true;
                    return;
                }
            }
        }

        public bool IsTreeMapEnabled()
        {
            return treeMapRoot.activeSelf;
        }

        public Vector3 GetPlayerCursorPosition()
        {
            return playerCursor.transform.position;
        }

        /// <summary>
        /// True until the first node is selected; also true after a load whose saved node id was
        /// not found.
        /// </summary>
        public bool IsPlayerInFirstRoom()
        {
            return currentNode == currentWorld.firstNode;
        }

        /// <summary>
        /// The end of the tree is a node with no outgoing connections.
        /// </summary>
        public bool IsPlayerInLastRoom()
        {
            return availableNodes.Count == 0;
        }

        public TreeMapNode GetCurrentNode()
        {
            return currentNode;
        }

        public void SetAnomaliesInBossRooms(bool state)
        {
            anomaliesInBoss = state;
        }

        public void IncreaseAnomalies(int num)
        {
            anomaliesInc += num;
        }

        public void SetInvisibleNodesPerc(int perc)
        {
            invisibleNodesPerc = perc;
        }

        #region SaveGame
        /// <summary>
        /// Rebuilds the map from the save. The first loop also finds the saved current node by id,
        /// falling back to firstNode. Saved entries are applied by list position, not by id, so the
        /// save list must match node order; if the counts differ, the save is ignored and a new map
        /// is generated.
        /// </summary>
        public void InitializeTreeMapFromSave()
        {
            RunSaveData data = AppController.Instance.GetProgressionManager().GetRunSaveData();
            nodes = new List<TreeMapNode>();
            currentNode = currentWorld.firstNode;
            TreeMapNode[] childrenNodes = currentNode.transform.parent.GetComponentsInChildren<TreeMapNode>();
            foreach (TreeMapNode node in childrenNodes)
            {
                if(node.GetId() == data.currentNodeId)
                {
                    currentNode = node;
                }
                nodes.Add(node);
            }

            if (nodes.Count != data.treeMap.Count)
            {
                InitializeTreeNodes();
                return;
            }

            for(int i = 0; i < nodes.Count; i++)
            {
                nodes[i].SetNodeType(data.treeMap[i].room);
                nodes[i].SetReward(data.treeMap[i].reward);
                nodes[i].SetAnomaly(data.treeMap[i].hasAnomaly);
                if(data.treeMap[i].isHidden)
                {
                    nodes[i].SetNodeInvisible();
                }
            }
            availableNodes = currentNode.GetConnectedNodes();
        }

        /// <summary>
        /// Writes one entry per node in the same order that InitializeTreeMapFromSave reads them
        /// back.
        /// </summary>
        public List<TreeNodeSaveData> SaveCurrentTreeMap()
        {
            List<TreeNodeSaveData> treeMapList = new List<TreeNodeSaveData>();
            foreach (TreeMapNode node in nodes)
            {
                TreeNodeSaveData data = new TreeNodeSaveData();
                data.id = node.GetId();
                data.reward = node.GetReward();
                data.room = node.GetRoomType();
                data.hasAnomaly = node.HasAnomaly();
                data.isHidden = !node.IsNodeVisible();
                treeMapList.Add(data);
            }
            return treeMapList;
        }
        #endregion

        #region Events

        /// <summary>
        /// While the map is visible, any switch away from the Menu input map is switched back to
        /// Menu.
        /// </summary>
        private void OnInputMapSwitched (OnInputMapSwitched eventData)
        {
            if (treeMapRoot.activeSelf && eventData.NewInputMap != "Menu")
            {
                inputManager.SwitchInputMap("Menu", true);
            }
        }

        /// <summary>
        /// Switching to a controller while the map is open puts the highlight on the top node;
        /// switching to mouse clears it, since hovering takes over.
        /// </summary>
        private void OnInputChanged(OnInputChanged eventData)
        {
            if (treeMapRoot.activeSelf)
            {
                if (eventData.IsController())
                {
                    HighlightFirstNode();
                }
                else
                {
                    RemoveHighlightFromNodes();
                }
            }
        }

        private void OnWorldLoaded(OnWorldLoaded eventData)
        {
            if (eventData.WorldLoaded == World.None)
            {
                return;
            }

            World actualWorld = eventData.WorldLoaded;
            // If no entry matches the loaded world, currentWorld keeps its previous value.
            foreach(WorldTree world in worlds)
            {
                if(world.world == actualWorld)
                {
                    currentWorld = world;
                    break;
                }
            }

            // The world's map object is turned on before generation, and the map itself is left
            // hidden after the cursor and camera are placed on currentNode.
            currentWorld.worldTree.SetActive(true);
            if (AppController.Instance.GetProgressionManager().CheckRunSaved())
            {
                InitializeTreeMapFromSave();
            }
            else
            {
                InitializeTreeNodes();
            }
            MovePlayerCursor(currentNode);
            treeCamera.MoveCameraToCurrentNode();
            ActivateTreeMap(false);
        }

        private void OnWorldUnloaded(OnWorldUnloaded eventData)
        {
            if (eventData.WorldUnloaded == World.None)
            {
                return;
            }
            currentWorld.worldTree.SetActive(false);
        }

        /// <summary>
        /// Dims all lines going out of the old node to translucent white, then gives the completed
        /// color to the line at the same index as the chosen connection. This expects GetLines and
        /// GetConnectedNodes to be parallel lists.
        /// </summary>
        private void OnTreeMapNodeSelected(OnTreeMapNodeSelected eventData)
        {
            List<TreeMapNode> oldNodeConnected = eventData.OldNode.GetConnectedNodes();
            for (int i = 0; i < oldNodeConnected.Count; i++)
            {
                oldNodeConnected[i].GetAvailableFeedback().StopFeedbacks();
            }

            if (eventData.OldNode.GetLines().Count > 0)
            {
                List<LineRenderer> lines = eventData.OldNode.GetLines();
                for (int i = 0; i < lines.Count; i++)
                {
                    lines[i].startColor = new Color32(255, 255, 255, 30);
                    lines[i].endColor = new Color32(255, 255, 255, 30);
                }
            }

            for (int i = 0; i < eventData.OldNode.GetConnectedNodes().Count; i++)
            {
                if(eventData.OldNode.GetConnectedNodes()[i] == eventData.NodeSelected)
                {
                    eventData.OldNode.GetLines()[i].startColor = completedColor;
                    eventData.OldNode.GetLines()[i].endColor = completedColor;
                }
            }
        }

        private void OnTreeMapActivated(OnTreeMapActivated eventData)
        {
            UpdateTreeMapUI();
        }

        /// <summary>
        /// Ends this manager's bus handling for the finished run; OnInputMapSwitched is not among
        /// the handlers removed here.
        /// </summary>
        private void OnRunCompleted(OnRunCompleted eventData)
        {
            eventBus.Unsubscribe<OnTreeMapNodeSelected>(OnTreeMapNodeSelected);
            eventBus.Unsubscribe<OnTreeMapActivated>(OnTreeMapActivated);
            eventBus.Unsubscribe<OnInputChanged>(OnInputChanged);
            eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
            eventBus.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
            eventBus.Unsubscribe<OnWorldUnloaded>(OnWorldUnloaded);
            eventBus.Unsubscribe<OnDialogTriggered>(OnDialogTriggered);
            eventBus.Unsubscribe<OnDialogFinished>(OnDialogFinished);
        }

        private void OnDialogTriggered(OnDialogTriggered eventData)
        {
            canGoToNode = false;
        }

        private void OnDialogFinished(OnDialogFinished eventData)
        {
            canGoToNode = true;
        }

        #endregion
    }
}
