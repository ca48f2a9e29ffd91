using System.Collections.Generic;

namespace Yandex.Money.API
{
    /// <summary>
    /// XFormWrapper.SetAllValues, which HistoryOperationProcessor calls and 004's XFormWrapper does not
    /// hold yet: fills each field whose bind the values name. Belongs in XFormWrapper (004).
    /// </summary>
    public static class XFormWrapperValues
    {
        public static void SetAllValues(this XFormWrapper xForm, Dictionary<string, string> values)
        {
            if (values == null)
                return;
            SetValues(xForm.Fields, values);
        }

        private static void SetValues(IEnumerable<XformField> fields, Dictionary<string, string> values)
        {
            foreach (var field in fields)
            {
                var group = field as XformGroupField;
                string value;
                if (group != null)
                    SetValues(group.Childs, values);
                else if (field.Bind != null && values.TryGetValue(field.Bind, out value))
                    field.Value = value;
            }
        }
    }
}
