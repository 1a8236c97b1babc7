/*
 * Recycles a fixed set of pooled cells to show a long list inside a UIPanel. Callers fill
 * displayIndexes with addCellToDisplay; ResetPosition then measures once, lays out one screen of
 * cells in rows of columnCount and tells each cell its data index. updateScroll moves every cell
 * by the drag delta; cells crossing the top or bottom edge are rekeyed by one screen of slots and
 * moved to the opposite end. Dragging past the first or last entry starts a snap-back that
 * FixedUpdate plays out, and drags are ignored until it ends.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using Mivevik.SpawnSystem;

public class InfiniteScroller : MonoBehaviour {

    // INSPECTOR VARIABLES
    public string spawnPoolName;
    public int columnCount; // Vertical... for now ;-)
    public UIPanel parentPanel;
    /// <summary>
    /// When both components are zero, the cell size is read from the prefab's BoxCollider instead.
    /// </summary>
    public Vector2 preSetBlockSize = Vector3.zero;
    public bool centerContents;
    public float xOffset;

    /// <summary>
    /// Panel top and bottom edges in this transform's local space, taken once at setup. Cells
    /// beyond them are recycled.
    /// </summary>
    private float startTop; // used for culling
    private float startBottom; // used for culling
    private float cellBlockHeight;
    private float cellBlockWidth;
    private int floorIndex;
    private int ceilIndex;
    private List<int> displayIndexes = new List<int>();
    /// <summary>
    /// Maps a slot key to the cell placed there, and key k shows displayIndexes[k]. Scrolling
    /// shifts keys by cellsOnScreenAtOnce. Keys can fall below zero or past the list, and there the
    /// cell is left inactive.
    /// </summary>
    public Dictionary<int, GameObject> objectForIndexList = new Dictionary<int, GameObject>();
    private int entriesInColumn;
    private int cellsOnScreenAtOnce; // columnCount * entriesInRow (paddingAdjusted)
    private Vector2 lastScrollDelta;
    private bool snappingBack;
    /// <summary>
    /// Distance the snap-back still has to move the cells. It shrinks to zero over the snap.
    /// </summary>
    private Vector2 snapDistance;
    private float snapSpeedMultiplier;
    private bool setupFinished;
    private GameObject thisRepositionObj;

    /// <summary>
    /// Runs once, from the first ResetPosition. Borrows one cell to read its size, then works out
    /// how many rows fit the panel. A 400-unit-high panel with 90-unit cells gives ceil(4.44) = 5
    /// rows, and with 2 columns 10 cells per screen. The borrowed cell goes back to the pool.
    /// </summary>
    private void doSetup() {

        GameObject prefabRef = SpawnPoolOverlord.singleton.getObjectFromPool(spawnPoolName);
        prefabRef.transform.parent = transform;
        prefabRef.transform.localScale = Vector3.one;

        if (preSetBlockSize.x == 0 && preSetBlockSize.y == 0) {

            Vector3 prefabSize = prefabRef.GetComponent<BoxCollider>().size;
            cellBlockWidth = prefabSize.x;
            cellBlockHeight = prefabSize.y;
        } else {

            cellBlockWidth = preSetBlockSize.x;
            cellBlockHeight = preSetBlockSize.y;
        }

        // GetSides returns the panel's side points in this transform's space: [0] left, [1] top,
        // [2] right, [3] bottom.
        startTop = parentPanel.GetSides(transform)[1].y;
        startBottom = parentPanel.GetSides(transform)[3].y;

        entriesInColumn = Mathf.CeilToInt(Mathf.Abs(parentPanel.GetSides(transform)[3].y - startTop) / cellBlockHeight);

        cellsOnScreenAtOnce = entriesInColumn * columnCount;

        SpawnPoolOverlord.singleton.returnObjectToPool(prefabRef);

        setupFinished = true;
    }

    void FixedUpdate() {
        if (snappingBack) {
            updateScrollerSnap();
        }
    }

    public void addCellToDisplay(int inIdx) {
        displayIndexes.Add(inIdx);
    }

    /// <summary>
    /// Empties the index list and returns every placed cell to the pool. The cells are collected
    /// into a stack before any is returned, so the dictionary is not enumerated while cells go
    /// back. The dictionary is then cleared.
    /// </summary>
    public void clearDisplay() {
        displayIndexes.Clear();
        while (displayIndexes.Count > 0) {
            displayIndexes.RemoveAt(0);
        }
        
        Stack<GameObject> cellStack = new Stack<GameObject>();
        foreach (KeyValuePair<int, GameObject> kvp in objectForIndexList) {
            cellStack.Push(kvp.Value);
        }
        while (cellStack.Count > 0) {
            SpawnPoolOverlord.singleton.returnObjectToPool(cellStack.Pop());
        }
        objectForIndexList.Clear();
    }

    /// <summary>
    /// Lays out the first screen from displayIndexes, reusing cells already keyed 0 to ceilIndex -
    /// 1 and drawing the rest from the pool. It must follow the addCellToDisplay calls, since only
    /// min(list count, cellsOnScreenAtOnce) cells are placed.
    /// </summary>
    public void ResetPosition() {
        
        if (!setupFinished) {
            doSetup();
        }

        snappingBack = false;

        floorIndex = 0;
        if (displayIndexes.Count >= cellsOnScreenAtOnce) {
            ceilIndex = cellsOnScreenAtOnce;
        } else {
            ceilIndex = displayIndexes.Count;
        }
        // Cells that scrolling rekeyed off the first screen go back to the pool; the loop below
        // places the first screen again.
        foreach (int key in new List<int>(objectForIndexList.Keys)) {
            if (key < 0 || key >= ceilIndex) {
                cullCellAtIndex(key);
            }
        }

        float validWidth = 0f;
        Vector3 pCenter = Vector3.zero;
        int vCol = 0;
        float x = 0f;
        // Centring splits the panel width left over after columnCount cells evenly on both sides.
        // A 600-wide panel with 2 cells of 200 starts 100 in from the left edge, plus xOffset.
        if (centerContents) {
            float neededWidth = cellBlockWidth * columnCount;
            float extraWidth = parentPanel.GetSides(transform)[2].x - parentPanel.GetSides(transform)[0].x - neededWidth;
            x = parentPanel.GetSides(transform)[0].x + (extraWidth / 2) + xOffset;
        } else {
            x = parentPanel.GetSides(transform)[0].x + xOffset;
        }
        int pos = -1; // start negative to avoid ++
        int tempRow = 0;
        // Places cells row by row, with pos as the column and tempRow as the row. With 2 columns,
        // slots 0 and 1 fill row 0 and slot 2 starts row 1. Each cell is centred half a cell in
        // from the row's left edge and from the panel top.
        for (int validCount = 0, i = 0; i < cellsOnScreenAtOnce; i++, validCount++) {
            if (validCount >= displayIndexes.Count) {
                break;
            }
            if (!objectForIndexList.ContainsKey(i)) {
                thisRepositionObj = SpawnPoolOverlord.singleton.getObjectFromPool(spawnPoolName);
                thisRepositionObj.transform.parent = transform;
                thisRepositionObj.transform.localScale = Vector3.one;

                objectForIndexList.Add(i, thisRepositionObj);
            } else {
                thisRepositionObj = objectForIndexList[i];
            }
     
            pos++; // position in sequence of individual isntance in row
            thisRepositionObj.transform.localPosition = new Vector3(x + (cellBlockWidth / 2f) + (cellBlockWidth * pos),
                                                   startTop - (cellBlockHeight / 2f) - (cellBlockHeight * tempRow), 0f);
            if (pos == columnCount - 1) { // reset for new row
                pos = -1;
                tempRow++;
            }
                        
            // The cell's name is set to its data index, and updateObjectCulling compares names to
            // spot the last entry.
            thisRepositionObj.SendMessage("infScrollerUpdateIdx", displayIndexes[validCount], SendMessageOptions.DontRequireReceiver);
            thisRepositionObj.name = displayIndexes[validCount].ToString();
        }

        // Deactivating and reactivating the scroller sends OnDisable and OnEnable to it and its
        // active children.
        gameObject.SetActive(false);
        gameObject.SetActive(true);
    }

    public void updateScroll(Vector2 speed) {
            
        if (snappingBack) {
            return;
        }
        lastScrollDelta = speed;

        // MOVE chart
        foreach (KeyValuePair<int, GameObject> listEntry in objectForIndexList) {
            listEntry.Value.transform.localPosition += new Vector3(speed.x, speed.y, 0f);
        }
        
        updateObjectCulling(speed);
    }

    private void cullCellAtIndex(int thisIdx) {
        SpawnPoolOverlord.singleton.returnObjectToPool(objectForIndexList[thisIdx]);
        objectForIndexList.Remove(thisIdx);
    }

    /// <summary>
    /// A positive y delta means cells move up. A cell wholly above the top edge is moved down by
    /// one screen of rows (cellBlockHeight * entriesInColumn) and its key is raised by
    /// cellsOnScreenAtOnce. With 5 rows, 2 columns and 90-unit cells, key 0 becomes key 10 and
    /// drops 450 units. Negative deltas do the mirror image at the bottom edge.
    /// </summary>
    private void updateObjectCulling(Vector2 inDelta) {
        bool snapback = false;
        if (inDelta.y > 0f) { // check for objects needing to be sent to the other end.
            
            Stack<int> deadObjects = new Stack<int>();
            
            foreach (KeyValuePair<int, GameObject> listEntry in objectForIndexList) {
                Bounds objBounds = listEntry.Value.GetComponent<BoxCollider>().bounds;

                float boundsVectorsMinY;
                float boundsVectorsMaxY;
                boundsVectorsMinY = transform.InverseTransformPoint(objBounds.min).y;
                boundsVectorsMaxY = transform.InverseTransformPoint(objBounds.max).y;
                
                if (boundsVectorsMinY > startTop) {
                    // stack item up for deletion and moving below
                    deadObjects.Push(listEntry.Key);
                }
                // A cell more than half a cell above the top, while it shows the last entry or
                // while the list is shorter than a screen, means the end has been passed. A
                // 1.5-cell downward snap-back is then set and nothing is recycled this call.
                if (boundsVectorsMaxY > (startTop + (cellBlockHeight / 2f))) {
                    bool lastIndexVisible = (listEntry.Value.name == displayIndexes[displayIndexes.Count - 1].ToString());
                    if (lastIndexVisible || displayIndexes.Count < cellsOnScreenAtOnce) {
                        if (!snappingBack) {
                            snapback = true;
                            snapDistance.y = -(cellBlockHeight * 1.5f);
                        }
                    }
                }

            }
            if (snapback) {
                snapSpeedMultiplier = 1000f;
                snappingBack = true;
                return; // Can't continue on, huge jumps put in "snap back" to the top sets this off
            }
            while (deadObjects.Count > 0) {
                int thisKey = deadObjects.Pop();
                int newKey = thisKey + cellsOnScreenAtOnce;

                GameObject tempObj = objectForIndexList[thisKey];
                objectForIndexList.Remove(thisKey);

                Vector3 tempPos = tempObj.transform.localPosition;
                Vector3 newPos = new Vector3(tempPos.x, tempPos.y - (cellBlockHeight * entriesInColumn), 0f);
                tempObj.transform.localPosition = newPos;

                objectForIndexList.Add(newKey, tempObj);
                // Keys past the end of the list leave the cell inactive, so nothing shows after
                // the last entry.
                tempObj.SetActive((newKey < displayIndexes.Count ? true : false));

                if (tempObj.activeSelf) {
                    tempObj.SendMessage("infScrollerUpdateIdx", displayIndexes[newKey]);
                    tempObj.name = displayIndexes[newKey].ToString();
                }
            }
        } else if (inDelta.y < 0f) {
            try {
                Stack<int> deadObjects = new Stack<int>();       
                foreach (KeyValuePair<int, GameObject> listEntry in objectForIndexList) {
                    
                    Bounds objBounds = listEntry.Value.GetComponent<BoxCollider>().bounds;
                    float boundsVectorsMinY = transform.InverseTransformPoint(objBounds.min).y;
                    float boundsVectorsMaxY = transform.InverseTransformPoint(objBounds.max).y;
                    
                    if (boundsVectorsMaxY < startBottom) {
                        deadObjects.Push(listEntry.Key);
                    }
                    // Mirrors the top check. When slot 0 or one before it comes within half a cell
                    // of the bottom, or the list is shorter than a screen, the cells snap 1.5 cell
                    // heights upward.
                    if (boundsVectorsMinY < (startBottom + (cellBlockHeight / 2f))) {
                        if (listEntry.Key <= 0 || displayIndexes.Count < cellsOnScreenAtOnce) {
                            if (!snappingBack) {
                                snapback = true;
                                snapDistance.y = (cellBlockHeight * 1.5f);
                            }
                        }
                    }
                    
                }
                if (snapback) {
                    snapSpeedMultiplier = 1000f;
                    snappingBack = true;
                    return; // Can't continue on, huge jumps put in "snap back" to the top sets this off
                }
                while (deadObjects.Count > 0) {
                    int thisKey = deadObjects.Pop();
                    int newKey = thisKey - cellsOnScreenAtOnce;
                    
                    GameObject tempObj = objectForIndexList[thisKey];
                    objectForIndexList.Remove(thisKey);
                    
                    Vector3 tempPos = tempObj.transform.localPosition;
                    Vector3 newPos = new Vector3(tempPos.x, tempPos.y + (cellBlockHeight * entriesInColumn), 0f);
                    tempObj.transform.localPosition = newPos;
                    
                    objectForIndexList.Add(newKey, tempObj);
                    // Negative keys lie before the first entry, so their cells are hidden.
                    tempObj.SetActive((newKey > -1 ? true : false));

                    if (tempObj.activeSelf) {
                        tempObj.SendMessage("infScrollerUpdateIdx", displayIndexes[newKey]);
                        tempObj.name = displayIndexes[newKey].ToString();
                    }
                }
            } catch {}
        }
    }

    /// <summary>
    /// Moves the cells by the part of snapDistance covered this step, then recycles using the
    /// reversed last drag. With snapDistance.y = -150, a multiplier of 1000 and a 0.02 s step,
    /// thisStep is -130 and the cells move by -20. The multiplier falls by deltaTime each step, and
    /// the snap ends when snapDistance reaches zero.
    /// </summary>
    private void updateScrollerSnap() {
        Vector2 thisStep = Vector2.MoveTowards(snapDistance, Vector2.zero, Time.deltaTime * snapSpeedMultiplier);
        Vector2 applyThisMove = snapDistance - thisStep;
        snapSpeedMultiplier = Mathf.MoveTowards(snapSpeedMultiplier, 0f, Time.deltaTime);
        foreach (KeyValuePair<int, GameObject> listEntry in objectForIndexList) {
            Vector3 curPos = listEntry.Value.transform.localPosition;
            curPos.x += applyThisMove.x;
            curPos.y += applyThisMove.y;
            listEntry.Value.transform.localPosition = curPos;
        }
        updateObjectCulling(-lastScrollDelta);
        snapDistance = thisStep;
        if (snapDistance == Vector2.zero) {
            snappingBack = false;
        }
    }
    
}
