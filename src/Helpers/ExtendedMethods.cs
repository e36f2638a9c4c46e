/*
 * Extension methods for Revit documents, categories, category ids and elements: they work out the
 * path to show for a model, test category ids against the BuiltInCategory enum or cast them to it,
 * and look up an element's workset. GetWorkset calls GetAllWorksets, and GetAllWorksets returns an
 * empty list for a document that is not workshared, so the lookup then yields null instead of
 * failing.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElteNo.Helpers
{
    public static class ExtendedMethods
    {
        public static string GetModelFilePath(this Document doc)
        {
            // A null document gives an empty string. Otherwise the local PathName is kept unless
            // the model is workshared and its central path converts to a non-empty string.
            if (doc == null) return "";
            string path = doc.PathName;
            if (doc.IsWorkshared)
            {
                var cp = doc.GetWorksharingCentralModelPath();
                string cs = ModelPathUtils.ConvertModelPathToUserVisiblePath(cp);
                if ((cs != null) && (cs != ""))
                {
                    path = cs;
                }
            }
            return path;
        }


        public static bool IsBuiltInCategory(this Category cat, BuiltInCategory builtInCat)
        {
            if (cat == null) return false;
            // Compares the raw id value with the numeric value of the enum member.
            if ((cat.Id.Value == (long)builtInCat))
                return true;
            else
                return false;
        }
        public static bool IsBuiltInCategory(this Category cat)
        {
            if (cat == null) return false;
            return IsBuiltInCategory(cat.Id);
        }

        public static bool IsBuiltInCategory(this ElementId catId)
        {
            long value = catId.Value;
            // Ids outside the int range cannot match any member of the int-based enum. Rejecting
            // them first stops the narrowing cast from wrapping into a value that could match by
            // accident.
            if (value < int.MinValue || value > int.MaxValue) return false;
            return Enum.IsDefined(typeof(BuiltInCategory), (int)value);
        }

        public static BuiltInCategory ConvertToBuiltInCategory(this Category cat)
        {
            // There is no check here: a category id that is not built in becomes an undefined enum
            // value, and a null category throws.
            return (BuiltInCategory)cat.Id.Value;
        }

        public static BuiltInCategory ConvertToBuiltInCategory(this ElementId catId)
        {
            return (BuiltInCategory)catId.Value;
        }

        public static Workset GetWorkset(this Element element)
        {
            if (element == null) return null;
            if (element.WorksetId == null) return null;
            // A workset id whose IntegerValue is 0 is treated as having no workset, so it returns
            // null without a lookup.
            if (element.WorksetId.IntegerValue == 0) return null;
            Workset ret = element.Document.GetAllWorksets()?.FirstOrDefault(s => s.Id == element.WorksetId);
            return ret;
        }
        public static List<Workset> GetAllWorksets(this Document doc)
        {
            if (!doc.IsWorkshared)
            {
                return new List<Workset>();
            }
            FilteredWorksetCollector coll = new FilteredWorksetCollector(doc);
            return coll.ToWorksets().ToList();
        }

    }
}
