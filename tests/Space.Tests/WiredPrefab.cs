using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.UI;

namespace Space.Tests
{
    /// <summary>
    /// Builds a prefab as the editor would have wired it: every serialized object reference (and
    /// array or list of them, with one element) of the game's components points at a child object
    /// carrying that component, or at a game component already above it, down to a depth.
    /// </summary>
    public static class WiredPrefab
    {
        public static T Build<T>(string name, int depth = 3) where T : Component
        {
            return Child<T>(null, name, depth);
        }

        /// <summary>A scroll row prefab of the given size.</summary>
        public static T Row<T>(string name, float width, float height) where T : Component
        {
            var row = Build<T>(name);
            ((RectTransform)row.transform).sizeDelta = new Vector2(width, height);
            return row;
        }

        /// <summary>A wired child of parent, so components above it are reused.</summary>
        public static T Child<T>(Transform parent, string name, int depth = 3) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var component = (T)(go.GetComponent(typeof(T)) ?? go.AddComponent(typeof(T)));
            Wire(component, depth);
            return component;
        }

        public static void Wire(Component component, int depth)
        {
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            for (var type = component.GetType(); type.Assembly == typeof(Engine).Assembly; type = type.BaseType)
                foreach (var field in type.GetFields(all | BindingFlags.DeclaredOnly))
                {
                    if (field.IsNotSerialized || field.IsInitOnly || !(field.IsPublic || field.IsDefined(typeof(SerializeField)))
                        || field.IsDefined(typeof(HideInInspector)) || field.GetValue(component) as UnityEngine.Object != null
                        || (field.GetValue(component) as ICollection)?.Count > 0)
                        continue;
                    var ft = field.FieldType;
                    var element = ft.IsArray ? ft.GetElementType() : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
                    var value = Make(component, element ?? ft, field.Name, depth);
                    if (value == null) continue;
                    if (element == null) field.SetValue(component, value);
                    else if (ft.IsArray) { var array = Array.CreateInstance(element, 1); array.SetValue(value, 0); field.SetValue(component, array); }
                    else { var list = (IList)Activator.CreateInstance(ft); list.Add(value); field.SetValue(component, list); }
                }
        }

        static UnityEngine.Object Make(Component owner, Type type, string name, int depth)
        {
            if (!(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))) return null;
            if (type.Assembly == typeof(Engine).Assembly)
                for (var t = owner.transform; t != null; t = t.parent)
                    if (t.GetComponent(type) != null) return t.GetComponent(type);
            if (type == typeof(Graphic)) type = typeof(Image);
            if (type.IsAbstract || (type.Assembly == typeof(Engine).Assembly && depth == 0)) return null;
            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(owner.transform, false);
            if (type == typeof(GameObject)) return child;
            if (typeof(Transform).IsAssignableFrom(type)) return child.transform;
            if (type == typeof(UIScroll)) ScrollView(child);
            var component = child.GetComponent(type) ?? child.AddComponent(type);
            foreach (var selectable in child.GetComponents<Selectable>()) selectable.targetGraphic = child.GetComponent<Image>() ?? child.AddComponent<Image>();
            var slider = child.GetComponent<Slider>();
            if (slider != null) slider.handleRect = (RectTransform)((Component)Make(slider, typeof(Image), "Handle", 0)).transform;
            if (child.GetComponent<ScrollRect>() != null && child.GetComponent<ScrollRect>().content == null) ScrollView(child);
            if (type.Assembly == typeof(Engine).Assembly) Wire(component, depth - 1);
            return component;
        }

        /// <summary>The filter menu's item templates (a button with its labels) and its scrolling lists.</summary>
        public static void FilterMenu(FilterPanel panel)
        {
            foreach (var template in new[] { panel.primaryItemTemplate, panel.secondaryItemTemplate })
            {
                Wire(template.gameObject.AddComponent<FilterPanelButton>(), 0);
                template.gameObject.AddComponent<Button>().targetGraphic = template.gameObject.AddComponent<Image>();
                template.gameObject.SetActive(false);
            }
            ScrollView(panel.primaryDropdown.gameObject);
            ScrollView(panel.secondaryDropdown.gameObject);
        }

        /// <summary>A ScrollRect with its viewport and content, as a scroll view is made.</summary>
        public static ScrollRect ScrollView(GameObject go)
        {
            var scroll = go.GetComponent<ScrollRect>() ?? go.AddComponent<ScrollRect>();
            scroll.horizontal = false;
            ((RectTransform)go.transform).sizeDelta = new Vector2(750, 1334);
            scroll.viewport = GameHost.Layer(go, "Viewport");
            scroll.content = (RectTransform)new GameObject("Content", typeof(RectTransform)).transform;
            scroll.content.SetParent(scroll.viewport, false);
            return scroll;
        }
    }
}
