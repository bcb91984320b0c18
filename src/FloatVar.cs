using UnityEngine;
using System;
[CreateAssetMenu(menuName = "Vars / Float")][Serializable] public partial class FloatVar : GenericVar<float, FloatVar, FloatFunc, FloatRef> { }
[Serializable] public partial class FloatFunc : GenericFunc<float> { }
