// Small working replacement of NGUI's layout helpers (UIScrollView, UITable, UIGrid, UIWrapContent):
// the containers sort their active children, put them in that order in the transform and lay them out.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public enum Movement
    {
        Horizontal,
        Vertical,
        Unrestricted,
        Custom,
    }

    public Movement movement = Movement.Horizontal;

    // Nothing is clipped or scrolled here, so there is no offset to put back.
    public void ResetPosition()
    {
    }
}

public class UITable : UIWidgetContainer
{
    // Numeric is the project's own addition: by the number each child's name starts with.
    public enum Sorting
    {
        None,
        Alphabetic,
        Horizontal,
        Vertical,
        Custom,
        Numeric,
    }

    public Sorting sorting = Sorting.None;
    public Comparison<Transform> onCustomSort;
    public float cellHeight = 40f;
    public Vector2 padding = Vector2.zero;

    // The active children in display order.
    public List<Transform> GetChildList()
    {
        return NGUILayout.Sorted(transform, (int)sorting, onCustomSort);
    }

    // Rows go down from the table's origin, one cellHeight (plus padding) apart.
    public virtual void Reposition()
    {
        List<Transform> list = GetChildList();
        for (int i = 0; i < list.Count; i++)
        {
            list[i].SetAsLastSibling();
            list[i].localPosition = new Vector3(padding.x, -padding.y - i * (cellHeight + 2f * padding.y), 0f);
        }
    }
}

public class UIGrid : UIWidgetContainer
{
    public enum Sorting
    {
        None,
        Alphabetic,
        Horizontal,
        Vertical,
        Custom,
    }

    public Sorting sorting = Sorting.None;
    public Comparison<Transform> onCustomSort;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    // Cells per row; 0 puts every cell in one column.
    public int maxPerLine;

    public List<Transform> GetChildList()
    {
        return NGUILayout.Sorted(transform, (int)sorting, onCustomSort);
    }

    public virtual void Reposition()
    {
        List<Transform> list = GetChildList();
        for (int i = 0; i < list.Count; i++)
        {
            int col = maxPerLine > 0 ? i % maxPerLine : 0;
            int row = maxPerLine > 0 ? i / maxPerLine : i;
            list[i].SetAsLastSibling();
            list[i].localPosition = new Vector3(col * cellWidth, -row * cellHeight, 0f);
        }
    }

    public void AddChild(Transform trans)
    {
        if (trans == null)
            return;
        trans.parent = transform;
        Reposition();
    }
}

public class UIWrapContent : MonoBehaviour
{
    public int itemSize = 100;
    public int minIndex;
    public int maxIndex;

    // Places the active children one itemSize apart downwards, in sibling order.
    public void WrapContent()
    {
        int i = 0;
        foreach (Transform child in transform)
        {
            if (child.gameObject.activeSelf)
                child.localPosition = new Vector3(0f, -itemSize * i++, 0f);
        }
    }
}

// Shared sorting of UITable and UIGrid (both Sorting enums number their common values the same).
static class NGUILayout
{
    const int None = 0, Alphabetic = 1, Horizontal = 2, Vertical = 3, Custom = 4, Numeric = 5;

    public static List<Transform> Sorted(Transform parent, int sorting, Comparison<Transform> custom)
    {
        List<Transform> list = new List<Transform>();
        foreach (Transform child in parent)
        {
            if (child.gameObject.activeSelf)
                list.Add(child);
        }
        Comparison<Transform> cmp;
        switch (sorting)
        {
            case None: return list;
            case Horizontal: cmp = (a, b) => a.localPosition.x.CompareTo(b.localPosition.x); break;
            case Vertical: cmp = (a, b) => b.localPosition.y.CompareTo(a.localPosition.y); break;
            case Numeric: cmp = ByNumber; break;
            // Custom without a comparison falls back to names, as the game's comments expect.
            case Custom: cmp = custom ?? ByName; break;
            default: cmp = ByName; break;
        }
        // OrderBy is stable: equal children keep their sibling order.
        return list.OrderBy(t => t, Comparer<Transform>.Create(cmp)).ToList();
    }

    static int ByName(Transform a, Transform b)
    {
        return string.CompareOrdinal(a.name, b.name);
    }

    // By the leading digits of the name as a number; names without digits go last; ties by name.
    static int ByNumber(Transform a, Transform b)
    {
        string na = LeadingDigits(a.name), nb = LeadingDigits(b.name);
        if (na.Length == 0 || nb.Length == 0)
            return na.Length == nb.Length ? ByName(a, b) : (na.Length == 0 ? 1 : -1);
        int c = na.Length != nb.Length ? na.Length.CompareTo(nb.Length) : string.CompareOrdinal(na, nb);
        return c != 0 ? c : ByName(a, b);
    }

    static string LeadingDigits(string s)
    {
        int n = 0;
        while (n < s.Length && char.IsAsciiDigit(s[n]))
            n++;
        return s.Substring(0, n).TrimStart('0').PadLeft(n > 0 ? 1 : 0, '0');
    }
}
