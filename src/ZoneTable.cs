/*
 * Zone variant that also carries a table height.
 */
using UnityEngine;

public class ZoneTable : Zone
{
  public float tableHeight;
}
