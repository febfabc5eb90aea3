/*
 * An empty MonoBehaviour; it adds no members beyond inherited ones.
 */
using UnityEngine;

public class CoroutineRunner : MonoBehaviour {
}
