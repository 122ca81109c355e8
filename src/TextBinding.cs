/*
 * Subclass of DataBinding.DataBinding that adds no members of its own.
 */
using DataBinding;
using UnityEngine;
using UnityEngine.UI;

public class TextBinding : DataBinding.DataBinding
{

}
