/*
 * Empty property attribute used as a marker on serialized fields.
 */
using UnityEngine;

public class ReadonlyAttribute : PropertyAttribute {

}
