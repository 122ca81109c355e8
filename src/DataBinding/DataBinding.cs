using UnityEngine;

namespace DataBinding
{
    /// <summary>
    /// Base component of the data bindings such as TextBinding.
    /// </summary>
    public class DataBinding : MonoBehaviour
    {
    }
}
