/*
 * Gives the smallest world rectangle that covers the on-screen elements of the listed special
 * actions. Each action is looked up in the element table.
 */
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.UI;
using Rentetor.Tools.GUI;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools.Tutorials.Introduction
{
    [Serializable]
    public class SpecialActionRectProvider : IRectProvider
    {
        public bool TryGetWorldRect(out Rect rect)
        {
            bool found = false;
            rect = default;
            foreach (SpecialActionProxy action in _list)
            {
                // An action missing from the table, or whose element has no world rect, is
                // skipped.
                if (!_rectTable.TryGetValue(action, out SpecialActionElement element)
                    || !element.TryGetWorldRect(out Rect elementRect))
                { continue; }

                // The first rect found seeds the result, and every later one is merged with
                // Expand. With no rects found, the method returns false and rect stays default.
                if (found) { rect = rect.Expand(elementRect); continue; }
                
                found = true;
                rect = elementRect;
            }

            return found;
        }

        [SerializeField] private SpecialActionElementTable _rectTable = default;
        [SerializeField] private List<SpecialActionProxy> _list = default;
    }
}
