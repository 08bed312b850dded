/*
 * Empty PropertyAttribute; tagging a field with it carries no data.
 */
using UnityEngine;

public class ReadOnlyAttribute : PropertyAttribute
{}
