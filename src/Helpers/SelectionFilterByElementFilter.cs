/*
 * Revit pick filter that accepts an element only when it is a valid object with a real id, appears
 * in the optional id list and passes the given ElementFilter. Every reference is rejected, so only
 * whole elements can be picked.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElteNo.Helpers
{
    public class SelectionFilterByElementFilter : ISelectionFilter
    {
        /// <summary>
        /// Must be non-null, since AllowElement calls it without a check.
        /// </summary>
        ElementFilter filter;
        List<ElementId> ElementIds = null;
        /// <summary>
        /// Фильтр выбора 
        /// </summary>
        public SelectionFilterByElementFilter(ElementFilter filter, List<ElementId> elementIds = null)
        {


            this.filter = filter;
            ElementIds = elementIds;
        }

        public bool AllowElement(Element elem)
        {
            if (elem == null) return false;
            if (elem.IsValidObject == false) return false;
            if (elem.Id == null) return false;
            if (elem.Id == ElementId.InvalidElementId) return false;
            // A null list means no restriction, while an empty list rejects every element.
            // Contains is a linear search on each call.
            if (ElementIds != null)
            {
                if (ElementIds.Contains(elem.Id) == false)
                {
                    return false;
                }
            }
            if (filter.PassesFilter(elem) == false) return false;
            return true;

        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
