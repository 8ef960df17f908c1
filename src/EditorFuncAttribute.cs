/*
 * Property attribute storing one function-name string, settable only through its constructor.
 */
using UnityEngine;

public class EditorFuncAttribute : PropertyAttribute {

	public string func {get; private set;}

	public EditorFuncAttribute(string func) {
		this.func = func;
	}

}
