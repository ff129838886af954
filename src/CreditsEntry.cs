/*
 * Holds one credits section: a header and the names listed under it.
 */
using UnityEngine;
using System.Collections.Generic;

public struct CreditsEntry
{
    public string header;
    public List<string> names;
}
