/*
 * Builds and runs a recent-players submenu inside the escape menu by cloning the menu's own invite
 * button. Attach finds that button, inserts a relabelled copy just below it, and builds a hidden
 * panel on the root canvas; clicking the copy calls Show. Show copies the menu's text style and
 * refills the panel from the stored players. It then places the panel beside the button column,
 * hides that column's button rows, and adds a Back button and a faint version label. Hide destroys
 * those two and restores exactly the rows it hid. All state is static, so one panel serves the
 * most recently attached QuickMenuManager.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using HarmonyLib;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RecentPlayers
{
    // Adds a "Recent players" entry to the escape menu beside "Invite Friends", matching its
    // button style and font size. Picking a player opens their Steam profile.
    internal static class RecentPlayersMenu
    {
        /// <summary>
        /// Search skips any button whose name starts with this, so our own clones (all named
        /// RecentPlayers_...) are never taken for the invite button.
        /// </summary>
        private const string Prefix = "RecentPlayers_";
        private const float TitleScale = 1f;
        private const float RowScale = 0.75f; // player rows read smaller than the title
        private const float ScreenMargin = 24f; // breathing room between the panel and the screen edges
        /// <summary>
        /// The manager last attached; together with a non-null panel it makes a repeat Attach for
        /// the same manager a no-op.
        /// </summary>
        private static QuickMenuManager owner;
        /// <summary>
        /// The stock button every entry, row and Back button is cloned from, and whose label
        /// MatchMenuStyle reads the text style from.
        /// </summary>
        private static Button template;
        private static GameObject mainButtons; // the main menu's own button column (anchor the panel to this)
        /// <summary>
        /// The outermost canvas above the template; the panel is parented here and PlacePanel
        /// measures positions in its local space.
        /// </summary>
        private static RectTransform canvasRect;
        private static GameObject panel;
        private static TMP_FontAsset font;
        private static TMP_Text menuLabel; // a sample of the menu's own text, used to copy the look exactly
        /// <summary>
        /// Defaults that hold only until Attach or MatchMenuStyle reads the real values from the
        /// menu label.
        /// </summary>
        private static float baseFontSize = 24f;
        private static Color textColor = Color.white;
        /// <summary>
        /// World y-scale of the menu label; ApplyMenuLook divides it by each new label's own world
        /// scale so the text looks the same size on screen.
        /// </summary>
        private static float menuTextScale = 1f;
        /// <summary>
        /// Static and never reset, so the style diagnostics are logged once per process, not once
        /// per Show.
        /// </summary>
        private static bool loggedStyle;

        public static void Attach(QuickMenuManager qm)
        {
            // A new manager, or an earlier attempt that left panel null, runs the whole setup
            // again.
            if (qm == null || (owner == qm && panel != null)) return;
            owner = qm;
            panel = null; // rebuild for a new QuickMenuManager
            template = FindInviteButton(qm);
            // Leaving panel null makes Show a no-op, and the next Attach with this same manager
            // tries again.
            if (template == null) { Mod.Log.LogWarning("Could not find the \"Invite Friends\" button; menu entry not added."); return; }
            // Everything Show hides and Hide restores is a direct child of this container.
            mainButtons = template.transform.parent.gameObject;
            var label = template.GetComponentInChildren<TMP_Text>(true);
            if (label != null) { font = label.font; baseFontSize = label.fontSize; textColor = label.color; }

            // the menu lives in ROOT canvases; pin our popup panels there instead of the nested ones
            var canvases = template.GetComponentsInParent<Canvas>(true);
            // GetComponentsInParent returns the nearest canvas first and walks upward, so the last
            // element is the outermost one.
            canvasRect = canvases.Length > 0 ? (RectTransform)canvases[canvases.Length - 1].transform
                                             : (RectTransform)mainButtons.transform.parent;

            // copy the real "Invite Friends" button (style, highlight, click-sound event trigger), then
            // retext the copy — everything else stays stock, so nothing fights us every frame
            var entry = UnityEngine.Object.Instantiate(template.gameObject, template.transform.parent);
            entry.name = "RecentPlayers_MenuEntry";
            // Sibling order is what a layout group stacks by, so this puts the entry directly
            // under the template.
            entry.transform.SetSiblingIndex(template.transform.GetSiblingIndex() + 1);
            // For example, "Invite Friends" becomes "Recent players"; a label without that phrase
            // is replaced outright by "Recent players".
            SetLabel(entry, EntryLabel(GetLabel(template.gameObject)));
            var entryText = entry.GetComponentInChildren<TMP_Text>(true);
            // The new wording is longer than the stock one, so wrapping is turned off to keep it
            // on one line.
            if (entryText != null) { entryText.enableWordWrapping = false; entryText.overflowMode = TextOverflowModes.Overflow; }
            // SetClick replaces the copied onClick event, so the clone no longer runs the invite
            // action.
            SetClick(entry, Show);

            // make room for the new entry below "Invite Friends" by sliding the rows under it down
            MakeRoomBelow((RectTransform)template.transform, (RectTransform)entry.transform);

            // Built once per Attach and kept inactive until Show.
            panel = BuildPanel();
        }

        /// <summary>
        /// The order matters: style comes before Rebuild so the new texts use it. PlacePanel must
        /// read the column's rows while they are still active, before they are hidden.
        /// AddBackButton then reads the hidden list, and AddVersionLabel needs the placed panel's
        /// first row.
        /// </summary>
        public static void Show()
        {
            if (panel == null) return;
            MatchMenuStyle();
            Rebuild();
            panel.transform.SetAsLastSibling();
            panel.SetActive(true);
            PlacePanel();
            SetMainButtonsVisible(false); // swap the column out; the panel takes its place
            AddBackButton();
            AddVersionLabel();
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(null); // clear the highlight inherited from the clicked button
        }

        public static void Hide()
        {
            // Guards against a Hide while already hidden, which would otherwise re-show rows and
            // clear the list twice.
            if (panel == null || !panel.activeSelf) return;
            panel.SetActive(false);
            // The Back button and version label are destroyed here and recreated by every Show, so
            // at most one of each exists.
            if (backButton != null) UnityEngine.Object.Destroy(backButton);
            backButton = null;
            if (versionLabel != null) UnityEngine.Object.Destroy(versionLabel);
            versionLabel = null;
            SetMainButtonsVisible(true);
        }

        /// <summary>
        /// Exists only while the panel is showing.
        /// </summary>
        private static GameObject backButton;

        // Placed on the row of the lowest of the hidden main-menu buttons
        private static void AddBackButton()
        {
            // Finds the hidden button whose bottom-left corner is lowest in world space, so Back
            // takes over the bottom row of the column.
            RectTransform lowest = null;
            float lowestY = float.MaxValue;
            var corners = new Vector3[4];
            foreach (var go in hiddenButtons)
            {
                var b = go.GetComponentInChildren<Button>(true);
                if (b == null) continue;
                ((RectTransform)b.transform).GetWorldCorners(corners);
                if (corners[0].y < lowestY) { lowestY = corners[0].y; lowest = (RectTransform)b.transform; }
            }

            // always appended last so our layout handling applies and no stock spacer sits after us
            backButton = AddMenuButton("> Back", RowScale, Hide, mainButtons.transform);
            var backRect = (RectTransform)backButton.transform;
            var backLayout = backButton.GetComponent<LayoutElement>();
            if (backLayout != null) backLayout.ignoreLayout = true; // we position it by hand
            backRect.SetAsLastSibling();
            // With no hidden button to copy, the Back button keeps the position it was created
            // with.
            if (lowest == null) return;

            lowest.GetWorldCorners(corners); // bottom-left, top-left, top-right, bottom-right
            backRect.anchorMin = lowest.anchorMin;
            backRect.anchorMax = lowest.anchorMax;
            backRect.pivot = new Vector2(0f, 0.5f);

            // drop it onto the real button's own row, but never onto our panel's top line
            Vector3 pos = (corners[0] + corners[1]) * 0.5f;
            // Mirrors the panel's top inset at the bottom. For example, with a border top of 900
            // and a first row top of 860, the inset is 40. With a border bottom of 100 and a Back
            // height of 30, the centre lands at 100 + 40 + 15 = 155.
            if (TryGetBorderBounds(out var bottom, out var borderTop) && panel.transform.childCount > 0)
            {
                var first = (RectTransform)panel.transform.GetChild(0);
                first.GetWorldCorners(corners);
                float panelTopEdge = borderTop - corners[1].y;
                float backHalf = backRect.rect.height * backRect.lossyScale.y * 0.5f;
                if (panelTopEdge > 0f) pos.y = bottom + panelTopEdge + backHalf;
            }
            backRect.position = pos;
        }

        /// <summary>
        /// Exists only while the panel is showing.
        /// </summary>
        private static GameObject versionLabel;
        private const float VersionScale = 0.375f;
        private const string VersionAlpha = "#80";

        // "mod=<id>_vX.Y.Z" tucked into the menu's bottom-right corner, barely there
        private static void AddVersionLabel()
        {
            // Starts empty; the text is set only after alignment, so the preferred size measured
            // below reflects the final string.
            var tmp = AddText(mainButtons.transform, "", VersionScale);
            versionLabel = tmp.gameObject;
            versionLabel.name = "RecentPlayers_Version";
            // a layout participant would add its own height to the stack and shove the footer off screen
            versionLabel.AddComponent<LayoutElement>().ignoreLayout = true;
            tmp.horizontalAlignment = HorizontalAlignmentOptions.Right;
            // The alpha tag applies VersionAlpha to the whole string.
            tmp.text = $"<alpha={VersionAlpha}>mod=TalviTor_RecentPlayers_v{Mod.Version}";
            var rect = (RectTransform)versionLabel.transform;
            rect.SetAsLastSibling();
            rect.pivot = new Vector2(1f, 0f);
            // Sizing the rect to the text lets the bottom-right pivot sit exactly on the point set
            // below.
            rect.sizeDelta = new Vector2(tmp.preferredWidth, tmp.preferredHeight);
            // With no border graphic found, the label stays where it was created.
            if (!TryGetBorderRect(out var outerMin, out var outerMax)) return;
            var corners = new Vector3[4];
            float gap = 0f;
            if (panel.transform.childCount > 0)
            {
                ((RectTransform)panel.transform.GetChild(0)).GetWorldCorners(corners);
                // Uses the same inset the panel has at the top, so the label sits symmetrically in
                // the bottom corner.
                gap = outerMax.y - corners[1].y; // where the column's bottom border dips below our first row
            }
            // For example, a 20-unit text height times a world scale of 0.5 gives a 10-unit inset.
            if (gap <= 0f) gap = rect.rect.height * rect.lossyScale.y; // clear the border by a text height
            // Places the label's bottom-right corner that inset up and left from the border's
            // bottom-right corner.
            rect.position = new Vector3(outerMax.x - gap, outerMin.y + gap, rect.position.z);
        }

        // Screen-space vertical bounds of the column's bordered panel box
        private static bool TryGetBorderBounds(out float bottom, out float top)
        {
            // Only the vertical part of TryGetBorderRect, for the Back button placement.
            var ok = TryGetBorderRect(out var min, out var max);
            bottom = min.y; top = max.y;
            return ok;
        }

        // The column's bordered panel box as world corners (xy), from its enabled graphics outside
        // any button, leaving out our version label
        private static bool TryGetBorderRect(out Vector3 min, out Vector3 max)
        {
            // Starts inverted so the first corner sets both bounds. If no graphic qualifies, max
            // stays below min and the method returns false.
            min = new Vector3(float.MaxValue, float.MaxValue, 0f);
            max = new Vector3(float.MinValue, float.MinValue, 0f);
            var corners = new Vector3[4];
            foreach (var g in mainButtons.GetComponentsInChildren<Graphic>(false))
            {
                // GetComponentInParent also checks the graphic's own object, so graphics on the
                // buttons themselves are excluded along with their children. Hidden rows drop out
                // because only active graphics are listed.
                if (!(g.enabled && g.gameObject != versionLabel) || g.GetComponentInParent<Button>() != null) continue;
                ((RectTransform)g.transform).GetWorldCorners(corners);
                foreach (var c in corners) { min = Vector3.Min(min, c); max = Vector3.Max(max, c); }
            }
            return max.y > min.y && max.x > min.x;
        }

        /// <summary>
        /// Rows Show set aside; Hide empties it, and AddBackButton reads it to find the lowest row.
        /// </summary>
        private static readonly List<GameObject> hiddenButtons = new List<GameObject>();

        // Only the main container's own rows that hold a button
        private static void SetMainButtonsVisible(bool visible)
        {
            if (mainButtons == null) return;
            if (visible)
            {
                // bring back exactly what we set aside, even if the menu has since changed those rows
                foreach (var go in hiddenButtons) if (go != null) go.SetActive(true);
                hiddenButtons.Clear();
                return;
            }
            // Only active direct children holding a button are hidden. Rows the game had already
            // hidden are left alone and so are not wrongly re-shown later.
            foreach (Transform child in mainButtons.transform)
            {
                if (!child.gameObject.activeSelf) continue;
                if (child.GetComponentInChildren<Button>(true) == null) continue;
                child.gameObject.SetActive(false);
                hiddenButtons.Add(child.gameObject);
            }
        }

        public static void RefreshIfOpen()
        {
            // Rebuilds only while visible; a hidden panel is filled again on its next Show.
            if (panel != null && panel.activeSelf) Rebuild();
        }

        /// <summary>
        /// Anchored and pivoted top-left, so PlacePanel's anchoredPosition is an offset from the
        /// canvas's top-left corner. The layout group and fitter then size the panel to its rows.
        /// </summary>
        private static GameObject BuildPanel()
        {
            var go = new GameObject("RecentPlayers_Panel", typeof(RectTransform));
            var rt = (RectTransform)go.transform;
            // canvas root, so PlacePanel can set it where the menu column is
            rt.SetParent(canvasRect, false);
            rt.anchorMax = rt.anchorMin = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            var listLayout = go.AddComponent<VerticalLayoutGroup>();
            listLayout.childAlignment = TextAnchor.UpperLeft;
            listLayout.childControlWidth = true;
            listLayout.childControlHeight = true;
            listLayout.childForceExpandWidth = false;
            listLayout.childForceExpandHeight = false;
            // Makes the layout use each child's localScale, so rows scaled by RowScale also take
            // up proportionally less space.
            listLayout.childScaleWidth = true;
            listLayout.childScaleHeight = true;
            listLayout.spacing = 4f; // a little room so rows don't read as crowded
            var fitter = go.AddComponent<ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            go.SetActive(false);
            return go;
        }

        // Take the fonts, color and scale from the menu's own label, and scale the panel to the
        // column's world scale relative to the canvas
        private static void MatchMenuStyle()
        {
            // Re-read on every Show, since the menu label's size or scale can differ between
            // openings.
            var menu = template.GetComponentInChildren<TMP_Text>(true);
            menuLabel = menu;
            if (menu != null)
            {
                // force the mesh while it's active so its size and transforms are measurable
                if (menu.gameObject.activeInHierarchy) menu.ForceMeshUpdate();
                // A zero size or zero scale would make later text invisible, so the earlier value
                // is kept instead.
                if (menu.fontSize > 0f) baseFontSize = menu.fontSize;
                if (menu.transform.lossyScale.y > 0f) menuTextScale = menu.transform.lossyScale.y;
                font = menu.font; // the exact TMP asset the menu itself uses for this text
                textColor = menu.color;
            }
            // match the menu column's world scale
            float canvasScale = canvasRect.lossyScale.y;
            float menuScale = mainButtons.transform.lossyScale.y;
            // For example, a canvas scale of 2 and a column scale of 1.5 give the panel a local
            // scale of 0.75.
            float scale = canvasScale > 0f && menuScale > 0f ? menuScale / canvasScale : 1f;
            panel.transform.localScale = new Vector3(scale, scale, 1f);
            if (!loggedStyle && menu != null)
            {
                loggedStyle = true;
                var mlRT = (RectTransform)menu.transform;
                var btRT = (RectTransform)template.transform;
                Mod.Log.LogInfo($"Esc menu text: \"{menu.text}\" size={menu.fontSize} auto={menu.enableAutoSizing} "
                    + $"style={(menu.textStyle != null ? menu.textStyle.name + ' ' + menu.textStyle.styleOpeningDefinition : "none")} "
                    + $"rich={menu.richText} align={menu.alignment} labelScale={mlRT.lossyScale.y} buttonScale={btRT.lossyScale.y} "
                    + $"canvasScale={canvasScale} labelRect={mlRT.rect} buttonRect={btRT.rect} transition={template.transition}");
            }
        }

        // Wrap text as literal content, so no player name ever reads as a tag of our own
        private static string Literal(string s)
        {
            // Any noparse tags inside the name are stripped first, case-insensitively, so a name
            // cannot close the literal block early. For example, "a</NoParse><b>" becomes
            // "<noparse>a<b></noparse>".
            return $"<noparse>{System.Text.RegularExpressions.Regex.Replace(s ?? "", "</?noparse>", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase)}</noparse>";
        }

        private static void ApplyMenuLook(TMP_Text tmp, float scale)
        {
            // Copies from the menu's own label where one was found, otherwise only the font; the
            // label is never copied onto itself.
            if (menuLabel != null && tmp != menuLabel)
            {
                // the menu's own label: same atlas, material, style, color, and tag stylesheet entries
                tmp.font = menuLabel.font;
                tmp.fontSharedMaterial = menuLabel.fontSharedMaterial;
                tmp.fontStyle = menuLabel.fontStyle;
                tmp.characterSpacing = menuLabel.characterSpacing;
                tmp.color = menuLabel.color;
                tmp.styleSheet = menuLabel.styleSheet;
                tmp.textStyle = menuLabel.textStyle;
            }
            else if (font != null) tmp.font = font;
            tmp.richText = true;
            tmp.enableAutoSizing = false;
            tmp.enableWordWrapping = false;
            tmp.overflowMode = TextOverflowModes.Overflow;
            tmp.horizontalAlignment = HorizontalAlignmentOptions.Left;
            // size against the containers' own world scales, not a fixed mapping
            float labelScale = tmp.transform.lossyScale.y;
            // For example, a base of 24, a scale of 0.75, a menu text scale of 1.5 and a label
            // world scale of 0.5 give 24 × 0.75 × 3 = 54.
            tmp.fontSize = baseFontSize * scale * (labelScale > 0f ? menuTextScale / labelScale : 1f);
        }

        // Anchor the panel at the menu stack's left edge, then fit the height to the canvas so a
        // very long list can't slide off the screen
        private static void PlacePanel()
        {
            var corners = new Vector3[4];
            float topY = float.MinValue, stackLeft = float.MaxValue;
            foreach (Transform row in mainButtons.transform)
            {
                // Unlike SetMainButtonsVisible, this only counts rows whose own object carries the
                // Button.
                if (!row.gameObject.activeInHierarchy || row.GetComponent<Button>() == null) continue; // live buttons only
                ((RectTransform)row).GetWorldCorners(corners);
                var p = canvasRect.InverseTransformPoint(corners[1]); // top-left, canvas-local
                topY = Mathf.Max(topY, p.y);
                stackLeft = Mathf.Min(stackLeft, p.x); // rows are left-aligned under a shared parent: smallest wins
            }
            var cr = canvasRect.rect;
            // With no active rows to measure, the defaults keep the panel clear of the top-left
            // corner.
            if (topY == float.MinValue) { topY = cr.yMax - 96f; stackLeft = cr.xMin + 48f; } // no stack yet: clear of the corner
            var rt = (RectTransform)panel.transform;
            // The left edge of the stack is measured from the canvas's left, but never closer than
            // ScreenMargin.
            float x = Mathf.Max(stackLeft - cr.xMin, ScreenMargin); // never under the screen edge
            float y = -48f;
            rt.anchoredPosition = new Vector2(x, y);
            // measure, then shrink if taller than the canvas
            LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
            float available = cr.height - 96f;
            float height = rt.rect.height * rt.localScale.y;
            // For example, on a 1080-high canvas the available height is 984; a 1200-high panel is
            // scaled by 0.82.
            if (height > available && height > 0f) rt.localScale *= available / height; // shrink as a whole, text stays readable
        }

        private static void Rebuild()
        {
            for (int i = panel.transform.childCount - 1; i >= 0; i--)
            {
                var child = panel.transform.GetChild(i).gameObject;
                // Destroy only takes effect at the end of the frame, so each child is deactivated
                // first to keep it out of the layout PlacePanel forces right away.
                child.SetActive(false);
                UnityEngine.Object.Destroy(child);
            }
            AddText(panel.transform, "Recent players", TitleScale);
            var players = Mod.Store.Players;
            // With no stored players, this message follows the title and both loops below add
            // nothing.
            if (players.Count == 0) AddText(panel.transform, "> No recent players yet", RowScale);

            // connected lobbymates first, then everyone else; each group keeps most-recent-first order
            var present = Presence.Current();
            var lobby = new List<RecentPlayer>();
            var others = new List<RecentPlayer>();
            foreach (var player in players)
                ((ulong.TryParse(player.steamId, out var pid) && present.Contains(pid)) ? lobby : others).Add(player);
            foreach (var player in lobby) AddPlayerRow(player, inLobby: true);
            foreach (var player in others) AddPlayerRow(player, inLobby: false);
        }

        // The name goes in as literal text, so player text can never read as (or inject) a tag of our own
        private static void AddPlayerRow(RecentPlayer player, bool inLobby)
        {
            // A null from TimeAgo (an unparseable time) leaves the row without a suffix.
            var ago = inLobby ? "now" : TimeAgo(player.lastSeenUtc);
            // each group already says who's here: no per-row marker needed
            var info = ago == null ? "" : $" <size=0.8775em>({ago})</size>";
            // The lambda captures this player, so each row opens its own profile.
            AddMenuButton($"> {Literal(player.username)}{info}", RowScale, () => OpenProfile(player));
        }

        // Clone the real "Invite Friends" button for a row. Everything else stays stock — its graphics
        // and highlight live on the clone itself, so nothing fights us every frame; only the text,
        // size and position are ours.
        private static GameObject AddMenuButton(string text, float scale, UnityAction onClick, Transform parent = null)
        {
            var tmpl = (RectTransform)template.transform;
            var go = UnityEngine.Object.Instantiate(template.gameObject, parent != null ? parent : panel.transform, false);
            go.name = "RecentPlayers_Button";
            go.SetActive(true);
            // Scales from the template's own scale, so a scale of 1 reproduces the stock size.
            go.transform.localScale = tmpl.localScale * scale; // keep the stock look, just smaller
            // The copy may inherit a faded or disabled CanvasGroup from the menu's state when
            // cloned, so each one is forced fully visible and clickable.
            foreach (var group in go.GetComponentsInChildren<CanvasGroup>(true))
            {
                group.alpha = 1f;
                group.interactable = true;
                group.blocksRaycasts = true;
            }
            go.GetComponent<Button>().interactable = true;
            SetClick(go, onClick);
            var label = go.GetComponentInChildren<TMP_Text>(true);
            if (label != null)
            {
                ApplyMenuLook(label, scale);
                label.text = text;
            }
            var layout = go.GetComponent<LayoutElement>();
            if (layout == null) layout = go.AddComponent<LayoutElement>();
            layout.ignoreLayout = false; // row of the panel's own column — occupies its height, not the fitter's minimum
            // Pins each row to the template's exact width and height, so the panel's fitter stacks
            // rows of one stock size.
            layout.minWidth = layout.preferredWidth = tmpl.rect.width; // the stock container's exact button width
            layout.minHeight = layout.preferredHeight = tmpl.rect.height; // the stock container's exact button height
            layout.flexibleWidth = layout.flexibleHeight = -1f; // unset
            return go;
        }

        private static TextMeshProUGUI AddText(Transform parent, string text, float scale)
        {
            var go = new GameObject("RecentPlayers_Text", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var tmp = go.AddComponent<TextMeshProUGUI>();
            // Set first as a fallback; ApplyMenuLook overwrites it with the menu label's color
            // when that label is known.
            tmp.color = textColor;
            ApplyMenuLook(tmp, scale);
            // Text takes no clicks, so it never blocks the buttons under it.
            tmp.raycastTarget = false;
            tmp.text = text;
            return tmp;
        }

        // Open the player's Steam profile in the overlay, or in the browser if the overlay is off.
        private static void OpenProfile(RecentPlayer player)
        {
            // A steamId that does not parse as a number does nothing.
            if (!ulong.TryParse(player.steamId, out var id)) return;
            try
            {
                // Any exception from the Steam calls is logged and falls through to the browser.
                if (SteamClient.IsValid && SteamUtils.IsOverlayEnabled)
                {
                    SteamFriends.OpenUserOverlay(id, "steamid");
                    return; // overlay pops over the game
                }
            }
            catch (Exception ex) { Mod.Log.LogWarning("Steam overlay unavailable: " + ex.Message); }
            // Used when the Steam client is not valid, the overlay is off, or the overlay call
            // threw.
            Application.OpenURL($"https://steamcommunity.com/profiles/{id}");
        }

        private static string TimeAgo(string isoUtc)
        {
            // Returns null for text that does not parse, so the row shows no age.
            if (!DateTime.TryParse(isoUtc, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var dt)) return null;
            var span = DateTime.UtcNow - dt.ToUniversalTime();
            // For example, 59 s gives "59 seconds" and 90 s gives "1 minute"; a time in the future
            // makes the span negative and is clamped to "0 seconds".
            if (span.TotalMinutes < 1) return Plural(Math.Max(0, (int)span.TotalSeconds), "second");
            if (span.TotalHours < 1) return Plural((int)span.TotalMinutes, "minute");
            if (span.TotalDays < 1) return Plural((int)span.TotalHours, "hour");
            return Plural((int)span.TotalDays, "day");
        }

        /// <summary>
        /// Only exactly 1 takes the singular: "1 hour", but "0 hours" and "2 hours".
        /// </summary>
        private static string Plural(int n, string unit) => $"{n} {unit}{(n == 1 ? "" : "s")}";

        // ---- locating / copying the "Invite Friends" button ----

        // Restrict the search to quick/escape-menu canvases so unrelated mods' buttons can't hijack us.
        private static Button FindInviteButton(QuickMenuManager qm)
        {
            // Traverse reads the manager's menuContainer field by name; if it is missing or null,
            // the manager's own transform is searched instead.
            var menuContainer = Traverse.Create(qm).Field("menuContainer").GetValue<GameObject>();
            var root = menuContainer != null ? menuContainer.transform : qm.transform;
            // The broader fallback searches every Button in the loaded scenes, including inactive
            // ones.
            return Search(root.GetComponentsInChildren<Button>(true))
                   ?? Search(UnityEngine.Object.FindObjectsOfType<Button>(true));
        }

        private static Button Search(IEnumerable<Button> buttons)
        {
            foreach (var b in buttons)
            {
                if (b == null || b.name.StartsWith(Prefix)) continue;
                var label = GetLabel(b.gameObject);
                // Returns the first button whose label contains "invite" anywhere, ignoring case.
                if (label != null && label.IndexOf("invite", StringComparison.OrdinalIgnoreCase) >= 0) return b;
            }
            return null;
        }

        // A real word swap, not a hide — the clone keeps the menu's own label and highlight
        private static string EntryLabel(string original)
        {
            // Tolerates any whitespace and casing, for example "INVITE  FRIENDS". Text around the
            // phrase is kept in the replacement.
            if (original == null || !System.Text.RegularExpressions.Regex.IsMatch(original, @"invite\s+friends", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                return "Recent players";
            return System.Text.RegularExpressions.Regex.Replace(original, @"invite\s+friends", "Recent players", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        // Where the column is made of absolutely placed rows, put our entry one row below the
        // template and shift every button row below the template down by that same gap.
        private static void MakeRoomBelow(RectTransform anchor, RectTransform inserted)
        {
            var parent = anchor.parent;
            // With a layout group, inserting the sibling after the template already re-flows the
            // column.
            if (parent.GetComponent<LayoutGroup>() != null) return; // a real layout re-flows the column itself
            float yT = anchor.anchoredPosition.y;

            // our entry takes exactly one row's height below the template
            float rowHeight = 0f;
            var shifts = new List<RectTransform>();
            foreach (Transform child in parent)
            {
                if (child == anchor || child == inserted) continue;
                if (child.GetComponent<Button>() == null) continue;
                var row = (RectTransform)child;
                // Rows at or above the template's y are left in place, including ones on the same
                // row.
                if (row.anchoredPosition.y >= yT) continue; // above the template: stays put
                shifts.Add(row);
                float d = yT - row.anchoredPosition.y;
                // Keeps the smallest gap down to any lower row. For example, with the template at
                // -100 and rows at -160 and -220, the gap is 60. The entry then goes to -160 and
                // those rows move to -220 and -280.
                if (rowHeight == 0f || d < rowHeight) rowHeight = d;
            }
            // With no lower button rows to measure, 1.2 template heights is used as the gap.
            if (rowHeight == 0f) rowHeight = anchor.rect.height * 1.2f; // lone button / unmeasurable

            inserted.anchoredPosition = anchor.anchoredPosition - new Vector2(0f, rowHeight);
            foreach (var row in shifts) row.anchoredPosition -= new Vector2(0f, rowHeight);
        }

        // ---- label / click helpers ----

        private static string GetLabel(GameObject go) => go.GetComponentInChildren<TMP_Text>(true)?.text;

        private static void SetLabel(GameObject go, string text)
        {
            var t = go.GetComponentInChildren<TMP_Text>(true);
            if (t != null) t.text = text;
        }

        /// <summary>
        /// Replaces the whole event rather than adding to it, so copied listeners never fire. A
        /// null action leaves the button non-interactable.
        /// </summary>
        private static void SetClick(GameObject go, UnityAction onClick)
        {
            var b = go.GetComponent<Button>();
            b.onClick = new Button.ButtonClickedEvent();
            if (onClick != null) b.onClick.AddListener(onClick);
            else b.interactable = false;
        }
    }
}
