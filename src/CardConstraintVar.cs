using UnityEngine;
using System;
[CreateAssetMenu(menuName = "Vars / CardConstraint")][Serializable] public partial class CardConstraintVar : GenericVar<CardConstraint, CardConstraintVar, CardConstraintFunc, CardConstraintRef> { }
[Serializable] public partial class CardConstraintFunc : GenericFunc<CardConstraint> { }
[Serializable] public partial class CardConstraintRef : GenericRef<CardConstraint, CardConstraintVar, CardConstraintFunc, CardConstraintRef> { }
