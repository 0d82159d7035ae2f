using UnityEngine;
using UnityEngine.UI;

namespace Space.Tests
{
    /// <summary>Prefabs the core jobs' tests load, built as the engine builds them from their serialized fields.</summary>
    public static class CorePrefabs
    {
        public static GameObject GenericPopup()
        {
            var root = new GameObject("GenericPopup", typeof(RectTransform));
            var popup = root.AddComponent<GenericPopup>();
            popup.headerLabel = Child<Text>(root, "Header");
            popup.boldBodyLabel = Child<Text>(root, "BoldBody");
            popup.bodyLabel = Child<Text>(root, "Body");
            popup.closeButton = Child<RectTransform>(root, "CloseButton").gameObject;
            popup.buttons = new[] { Button(root, "Button0"), Button(root, "Button1") };
            return root;
        }

        static GenericButton Button(GameObject parent, string name)
        {
            var button = Child<GenericButton>(parent, name);
            button.button = button.gameObject.AddComponent<Button>();
            button.button.image = button.gameObject.AddComponent<Image>();
            button.buttonLabel = Child<Text>(button.gameObject, "Label");
            button.divider = Child<RectTransform>(button.gameObject, "Divider").gameObject;
            return button;
        }

        public static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }
    }
}
