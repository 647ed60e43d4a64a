/*
 * Declares an attribute that carries no data, so its presence alone is what marks the code it is
 * placed on.
 */
using System;

public class DebugMethodAttribute : System.Attribute {
    public DebugMethodAttribute() { }
}
