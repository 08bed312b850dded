/*
 * Declares a PropertyAttribute with no data, allowed once on any field.
 */
namespace Calnelia {

	using System;
	using UnityEngine;

	#region TagSelection
	[AttributeUsageAttribute(AttributeTargets.Field, AllowMultiple = false)]
	public class TagSelectionAttribute : PropertyAttribute {
		public TagSelectionAttribute() {
		}
	}
    #endregion
}
