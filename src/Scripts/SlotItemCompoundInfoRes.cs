/*
 * A component type with no fields or methods; it holds no data.
 */
using UnityEngine;
public class SlotItemCompoundInfoRes : MonoBehaviour {}
