using UnityEngine;
using System;
[CreateAssetMenu(menuName = "Vars / Bool")][Serializable] public partial class BoolVar : GenericVar<bool, BoolVar, BoolFunc, BoolRef> { }
[Serializable] public partial class BoolFunc : GenericFunc<bool> { }
