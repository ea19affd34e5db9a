// Stand-in for Prism (Prism.Forms / Prism.DryIoc.Forms), written from the app's callers: the values
// handed to and back from a dialog; `new DialogParameters { { "Key", value } }` works. GetValue of a
// missing key gives default(T).
using System.Collections.Generic;
using Prism.Common;

namespace Prism.Services.Dialogs
{
    public interface IDialogParameters : IEnumerable<KeyValuePair<string, object>>
    {
        int Count { get; }

        IEnumerable<string> Keys { get; }

        void Add(string key, object value);

        bool ContainsKey(string key);

        T GetValue<T>(string key);
    }

    public class DialogParameters : ParametersBase, IDialogParameters
    {
    }
}
