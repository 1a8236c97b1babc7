// The renderer's stand-in: prints what a player would see, the open dialogs top first, each with its
// active widgets in hierarchy order and the rows of its tables and grids in display order, then the city map.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Output is built as one string. Lines start with two spaces per indent level. Dialogs sit at
/// level 0, their widgets at level 1, and table rows nest further.
/// </summary>
public static class ScreenPrinter
{
    public static string Print()
    {
        StringBuilder sb = new StringBuilder();
        BFWUIManager ui = BFWUIManager.singleton;
        // With no manager or an empty stack, only the placeholder and the map line are returned.
        if (ui == null || ui.dialogStack.Count == 0)
            return "(no dialog open)\n" + Map();
        foreach (UIDialog dialog in ui.dialogStack)
        {
            sb.Append(dialog.GetType().Name).Append('\n');
            Children(dialog.transform, 1, sb);
        }
        return sb.Append(Map()).ToString();
    }

    // The city map behind the dialogs: the x of the camera the cycle sits on, the clock, the sky's colour and the lights.
    static string Map()
    {
        // With no active cycle, the map part is an empty string, so Print appends nothing after
        // the dialogs.
        MapDayNightCycle cycle = GameHost.ActiveInstances("MapDayNightCycle").FirstOrDefault() as MapDayNightCycle;
        if (cycle == null)
            return "";
        Color sky = cycle.skySprite.color;
        // Invariant culture keeps a dot as the decimal mark whatever the machine's locale. Camera
        // x 12.345 prints as 12.3, and time 6.5 as 6.50.
        return string.Format(CultureInfo.InvariantCulture, "map: camera x {0:0.0}, time {1:0.00} h, sky ({2:0.00}, {3:0.00}, {4:0.00}), lights {5}\n",
            cycle.transform.position.x, cycle.currentTime, sky.r, sky.g, sky.b, cycle.lightsCamera.enabled ? "on" : "off");
    }

    static void Children(Transform parent, int indent, StringBuilder sb)
    {
        // A child whose own active flag is off is skipped along with its whole subtree.
        foreach (Transform child in parent)
        {
            if (child.gameObject.activeSelf)
                Widgets(child.gameObject, indent, sb);
        }
    }

    static void Widgets(GameObject go, int indent, StringBuilder sb)
    {
        List<Transform> rows = null;
        // Every component may add its own line. If several components supply rows, the last table,
        // grid or scroller found wins.
        foreach (Component c in go.GetComponents<Component>())
        {
            string text = Describe(c);
            if (text != null)
                Line(sb, indent, go.name + text);
            if (c is UITable table)
                rows = table.GetChildList();
            else if (c is UIGrid grid)
                rows = grid.GetChildList();
            else if (c is InfiniteScroller scroller)
                rows = scroller.objectForIndexList.OrderBy(p => p.Key).Select(p => p.Value.transform).Where(t => t.gameObject.activeSelf).ToList();
        }
        // Without a row source, the children print at the same indent, so plain containers add no
        // depth.
        if (rows == null)
        {
            Children(go.transform, indent, sb);
            return;
        }
        // For a grid at indent 2, this header gets 4 spaces, each row title 6, and the row's
        // widgets 8.
        Line(sb, indent, go.name + " [" + rows.Count + " rows]");
        foreach (Transform row in rows)
        {
            // The row is named after its first behaviour whose type comes from the
            // SceneBuilder.Game assembly; without one, the object name is used.
            MonoBehaviour entry = row.GetComponents<MonoBehaviour>().FirstOrDefault(b => b.GetType().Assembly == SceneBuilder.Game);
            // Named as a click targets it: CLASS#N counts the active instances in scene order.
            string title = entry == null ? row.name : entry.GetType().Name + "#" + (GameHost.ActiveInstances(entry.GetType().Name).IndexOf(entry) + 1);
            Line(sb, indent + 1, "- " + title);
            Widgets(row.gameObject, indent + 2, sb);
        }
    }

    // One widget's state, after its object's name; null when there is nothing to show.
    static string Describe(Component c)
    {
        switch (c)
        {
            case UILabel label:
                // Empty labels are left out, and any alpha below 1 adds the dimmed mark.
                return label.text.Length == 0 ? null : ": " + Flat(label.text) + (label.alpha < 1f ? " (dimmed)" : "");
            case UIInput input:
                // An empty input shows its placeholder in brackets, or just the tag if the
                // placeholder is empty too.
                if (input.value.Length == 0)
                    return input.defaultText.Length == 0 ? " [input]" : " [input]: [" + Flat(input.defaultText) + "]";
                // A password value shows one star per character, so "abc" prints as ***.
                return " [input]: " + (input.inputType == UIInput.InputType.Password ? new string('*', input.value.Length) : Flat(input.value));
            case UIToggle toggle:
                return " [toggle]: " + (toggle.value ? "on" : "off");
            case UISlider slider:
                return " [slider" + (slider.enabled ? "" : " disabled") + "]: " + Number(slider.value);
            case UIProgressBar bar:
                return " [progress]: " + Number(bar.value);
            case UIPopupList list:
                return " [list]: " + list.value + " {" + string.Join(", ", list.items) + "}";
            case UIButton button:
                // Buttons get a line only when GameHost reports them disabled.
                return GameHost.IsDisabled(button) ? " [button disabled]" : null;
            case UISprite sprite:
                return string.IsNullOrEmpty(sprite.spriteName) ? null : " [sprite]: " + sprite.spriteName;
            case UITexture texture:
                return texture.mainTexture == null ? null : " [texture]";
        }
        return null;
    }

    static string Number(float value)
    {
        // At most two decimals, with trailing zeros dropped: 0.5 stays 0.5, 0.333 becomes 0.33, 1
        // becomes 1.
        return value.ToString("0.##", CultureInfo.InvariantCulture);
    }

    static string Flat(string text)
    {
        // Carriage returns are removed and line feeds become " | ", so "a\r\nb" prints as "a | b"
        // and each widget stays on one line.
        return text.Replace("\r", "").Replace("\n", " | ");
    }

    static void Line(StringBuilder sb, int indent, string text)
    {
        sb.Append(' ', indent * 2).Append(text).Append('\n');
    }
}
