/*
 * Sets this object's material render queue to thisDepth once, when the component starts,
 * controlling its draw order.
 */
using System;
using UnityEngine;

[Serializable]
public partial class setRenderDepth : MonoBehaviour
{
    public virtual void Start() => this.renderer.material.renderQueue = thisDepth;
}
