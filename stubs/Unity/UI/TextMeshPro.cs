// Stand-in for TextMesh Pro (TMPro), not the real one: text values kept, no font rendering; a dropdown whose list is plain GameObjects.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public float fontSize { get; set; } = 36;
        public bool richText { get; set; } = true;
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }

    public class TMP_Dropdown : Selectable, ISubmitHandler
    {
        [System.Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }
        public class DropdownEvent : UnityEvent<int> { }
        const float ItemHeight = 20, VisibleItems = 4;
        int selectedIndex;
        GameObject list;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public TMP_Text captionText { get; set; }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public bool IsExpanded => list;
        public int value { get => selectedIndex; set => Set(value, true); }
        public void SetValueWithoutNotify(int input) => Set(input, false);

        void Set(int input, bool notify)
        {
            int v = Mathf.Clamp(input, 0, Mathf.Max(0, options.Count - 1));
            if (v == selectedIndex) return;
            selectedIndex = v;
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(v);
        }

        public void RefreshShownValue()
        {
            if (captionText) captionText.text = selectedIndex < options.Count ? options[selectedIndex].text ?? "" : "";
        }

        public void ClearOptions()
        {
            options.Clear();
            selectedIndex = 0;
            RefreshShownValue();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Show();

        // Builds "Dropdown List" (ScrollRect > Viewport > Content) with one Toggle "Item i: text" per option and selects the current one.
        public void Show()
        {
            // No blocker is made: TMP's Show also adds a full-screen blocker whose click hides the
            // list. Here the list goes away through Hide, an item's toggle or OnDisable.
            if (!IsActive() || !IsInteractable() || list) return;
            RectTransform own = (RectTransform)transform;
            float width = own.rect.width, height = Mathf.Min(options.Count, VisibleItems) * ItemHeight;
            list = new GameObject("Dropdown List", typeof(RectTransform), typeof(ScrollRect));
            RectTransform listRect = Place(list, transform, new Vector2(0, -(own.rect.height + height) * 0.5f), new Vector2(width, height));
            RectTransform viewport = Place(new GameObject("Viewport", typeof(RectTransform), typeof(RectMask2D)), listRect, Vector2.zero, new Vector2(width, height));
            float contentHeight = options.Count * ItemHeight;
            RectTransform content = Place(new GameObject("Content", typeof(RectTransform)), viewport, new Vector2(0, (height - contentHeight) * 0.5f), new Vector2(width, contentHeight));
            ScrollRect scroll = list.GetComponent<ScrollRect>();
            scroll.viewport = viewport; scroll.content = content;
            Toggle current = null, previous = null;
            for (int i = 0; i < options.Count; i++)
            {
                GameObject item = new GameObject("Item " + i + ": " + options[i].text, typeof(RectTransform), typeof(Toggle));
                Place(item, content, new Vector2(0, (contentHeight - ItemHeight) * 0.5f - i * ItemHeight), new Vector2(width, ItemHeight));
                GameObject label = new GameObject("Item Label", typeof(RectTransform), typeof(TextMeshProUGUI));
                Place(label, item.transform, Vector2.zero, new Vector2(width, ItemHeight));
                label.GetComponent<TextMeshProUGUI>().text = options[i].text;
                Toggle toggle = item.GetComponent<Toggle>();
                toggle.SetIsOnWithoutNotify(i == selectedIndex);
                int index = i;
                toggle.onValueChanged.AddListener(_ => { value = index; Hide(); });
                toggle.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = previous };
                if (previous) { Navigation n = previous.navigation; n.selectOnDown = toggle; previous.navigation = n; }
                previous = toggle;
                if (i == selectedIndex) current = toggle;
            }
            EventSystem system = EventSystem.current;
            if (current && system) system.SetSelectedGameObject(current.gameObject);
        }

        static RectTransform Place(GameObject item, Transform parent, Vector2 position, Vector2 size)
        {
            RectTransform rect = (RectTransform)item.transform;
            rect.SetParent(parent, false);
            rect.sizeDelta = size;
            rect.anchoredPosition = position;
            return rect;
        }

        public void Hide()
        {
            if (!list) return;
            // Destroyed at once, where TMP fades the list out and destroys it only after the fade.
            Object.Destroy(list);
            list = null;
            EventSystem system = EventSystem.current;
            if (system && IsActive()) system.SetSelectedGameObject(gameObject);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (list) { Object.Destroy(list); list = null; }
        }
    }
}
