/*
 * Names a fixed list of twenty type arguments in closed generic form, so that the compiled code
 * refers to each of those instantiations. Four methods call the generic AddVariable,
 * RemoveVariable, GetVariable and GetValue on an IBlackboard once per type. CustomSpoof declares
 * Action, Func, IList and IDictionary locals over the same types. The 420 empty nested classes
 * derive from twenty-one NodeCanvas generic bases, each closed over every type. No member takes
 * input, keeps state or hands back a result. The receiver and the name argument are both null, and
 * all twenty types appear in the same order in every list.
 */
namespace ParadoxNotion.Internal{

	///No real need to even look at this file...
	internal class AOTDummy
	{
			/// <summary>
			/// The class never assigns this field, so it holds null. Its only use is as the source
			/// of the (string)o name argument in every blackboard call below.
			/// </summary>
			object o;
			/// <summary>
			/// Calls AddVariable once for each of the twenty type arguments, which gives twenty
			/// distinct closed instantiations of the one generic method in this body. The receiver
			/// and the name are both null, and nothing returned is kept, so the method computes
			/// nothing. What it contributes is the set of instantiations named in its compiled
			/// form.
			/// </summary>
			void NodeCanvas_Framework_IBlackboard_AddVariable_1(){
					// Declared null and never reassigned. Every call in this block goes through
					// this one reference. Its static type IBlackboard is what lets each generic
					// call bind at compile time to a concrete method with T fixed.
					NodeCanvas.Framework.IBlackboard d = null;
					// Casting a null object to string succeeds and yields null, so every call gets
					// a null name. The cast is needed only because o is typed object, and these
					// calls pass a string-typed name. The same pattern repeats in all four
					// methods.
					d.AddVariable<System.Boolean>((string)o);
					d.AddVariable<System.Single>((string)o);
					d.AddVariable<System.Int32>((string)o);
					// The UnityEngine entries begin here. Every list in the class uses one shared
					// order: bool, float and int first, then the vector and math types, physics
					// results, Space, BehaviourPlannerType and LayerMask. Keeping that order makes
					// a missing or extra entry easy to spot when two lists are compared line by
					// line.
					d.AddVariable<UnityEngine.Vector2>((string)o);
					d.AddVariable<UnityEngine.Vector3>((string)o);
					d.AddVariable<UnityEngine.Vector4>((string)o);
					d.AddVariable<UnityEngine.Quaternion>((string)o);
					// Keyframe, like Bounds, Color and Rect after it, is a UnityEngine struct.
					// Each value type given as a type argument produces its own instantiation,
					// separate from the others listed here.
					d.AddVariable<UnityEngine.Keyframe>((string)o);
					d.AddVariable<UnityEngine.Bounds>((string)o);
					d.AddVariable<UnityEngine.Color>((string)o);
					d.AddVariable<UnityEngine.Rect>((string)o);
					d.AddVariable<UnityEngine.ContactPoint>((string)o);
					d.AddVariable<UnityEngine.ContactPoint2D>((string)o);
					// UnityEngine.Collision and Collision2D are classes, while the other
					// UnityEngine entries are structs or enums. Because a class and many structs
					// are accepted by the same generic method, AddVariable cannot carry a
					// class-only or struct-only constraint on its type parameter.
					d.AddVariable<UnityEngine.Collision>((string)o);
					d.AddVariable<UnityEngine.Collision2D>((string)o);
					d.AddVariable<UnityEngine.RaycastHit>((string)o);
					d.AddVariable<UnityEngine.RaycastHit2D>((string)o);
					// UnityEngine.Space is an enum. It is the only UnityEngine enum among the
					// twenty entries, and it is passed in the same way as the structs.
					d.AddVariable<UnityEngine.Space>((string)o);
					// Written without a namespace, and the file has no using directives. C#
					// therefore resolves this name inside ParadoxNotion.Internal, then
					// ParadoxNotion, then the global namespace, so the type must be declared in
					// one of those. Moving it to another namespace breaks every one of its entries
					// in this class.
					d.AddVariable<BehaviourPlannerType>((string)o);
					// LayerMask is the last entry. A type added to the coverage goes after it, and
					// also in each of the other three methods, in CustomSpoof and in all
					// twenty-one nested class groups, so that every section keeps the same count.
					d.AddVariable<UnityEngine.LayerMask>((string)o);
			}

			/// <summary>
			/// Mirrors the AddVariable block, but calls RemoveVariable once per type with the same
			/// null receiver and null name. The result is twenty instantiations of RemoveVariable.
			/// </summary>
			void NodeCanvas_Framework_IBlackboard_RemoveVariable_2(){
					NodeCanvas.Framework.IBlackboard d = null;
					// Only the generic method differs from the matching line in the AddVariable
					// block. The type argument and the argument expression are the same.
					d.RemoveVariable<System.Boolean>((string)o);
					d.RemoveVariable<System.Single>((string)o);
					d.RemoveVariable<System.Int32>((string)o);
					d.RemoveVariable<UnityEngine.Vector2>((string)o);
					d.RemoveVariable<UnityEngine.Vector3>((string)o);
					d.RemoveVariable<UnityEngine.Vector4>((string)o);
					d.RemoveVariable<UnityEngine.Quaternion>((string)o);
					d.RemoveVariable<UnityEngine.Keyframe>((string)o);
					d.RemoveVariable<UnityEngine.Bounds>((string)o);
					d.RemoveVariable<UnityEngine.Color>((string)o);
					d.RemoveVariable<UnityEngine.Rect>((string)o);
					d.RemoveVariable<UnityEngine.ContactPoint>((string)o);
					d.RemoveVariable<UnityEngine.ContactPoint2D>((string)o);
					d.RemoveVariable<UnityEngine.Collision>((string)o);
					d.RemoveVariable<UnityEngine.Collision2D>((string)o);
					d.RemoveVariable<UnityEngine.RaycastHit>((string)o);
					d.RemoveVariable<UnityEngine.RaycastHit2D>((string)o);
					// Space appears at the same position in every block, between RaycastHit2D and
					// BehaviourPlannerType. Keeping that position lets the blocks be checked
					// against each other line by line.
					d.RemoveVariable<UnityEngine.Space>((string)o);
					d.RemoveVariable<BehaviourPlannerType>((string)o);
					d.RemoveVariable<UnityEngine.LayerMask>((string)o);
			}

			/// <summary>
			/// Calls GetVariable once for each of the twenty types, on the same null receiver with
			/// the same null name. Whatever GetVariable returns is discarded, so the block has no
			/// effect beyond naming twenty closed instantiations.
			/// </summary>
			void NodeCanvas_Framework_IBlackboard_GetVariable_3(){
					NodeCanvas.Framework.IBlackboard d = null;
					// The returned value is not stored. Only the choice of T on each line matters
					// to this method.
					d.GetVariable<System.Boolean>((string)o);
					d.GetVariable<System.Single>((string)o);
					d.GetVariable<System.Int32>((string)o);
					d.GetVariable<UnityEngine.Vector2>((string)o);
					d.GetVariable<UnityEngine.Vector3>((string)o);
					d.GetVariable<UnityEngine.Vector4>((string)o);
					d.GetVariable<UnityEngine.Quaternion>((string)o);
					d.GetVariable<UnityEngine.Keyframe>((string)o);
					d.GetVariable<UnityEngine.Bounds>((string)o);
					d.GetVariable<UnityEngine.Color>((string)o);
					d.GetVariable<UnityEngine.Rect>((string)o);
					d.GetVariable<UnityEngine.ContactPoint>((string)o);
					d.GetVariable<UnityEngine.ContactPoint2D>((string)o);
					// Collision is a class type, so this instantiation differs from the struct and
					// enum lines around it in how T is represented. It is still listed explicitly,
					// like every other entry.
					d.GetVariable<UnityEngine.Collision>((string)o);
					d.GetVariable<UnityEngine.Collision2D>((string)o);
					d.GetVariable<UnityEngine.RaycastHit>((string)o);
					d.GetVariable<UnityEngine.RaycastHit2D>((string)o);
					d.GetVariable<UnityEngine.Space>((string)o);
					d.GetVariable<BehaviourPlannerType>((string)o);
					d.GetVariable<UnityEngine.LayerMask>((string)o);
			}

			/// <summary>
			/// Calls GetValue once for each of the twenty types in the same order as the other
			/// three blocks. The receiver and the name are null, and no result is read.
			/// </summary>
			void NodeCanvas_Framework_IBlackboard_GetValue_4(){
					NodeCanvas.Framework.IBlackboard d = null;
					// Nothing is assigned from this call. The line exists in the body only for the
					// GetValue instantiation it names.
					d.GetValue<System.Boolean>((string)o);
					d.GetValue<System.Single>((string)o);
					d.GetValue<System.Int32>((string)o);
					d.GetValue<UnityEngine.Vector2>((string)o);
					d.GetValue<UnityEngine.Vector3>((string)o);
					d.GetValue<UnityEngine.Vector4>((string)o);
					d.GetValue<UnityEngine.Quaternion>((string)o);
					d.GetValue<UnityEngine.Keyframe>((string)o);
					d.GetValue<UnityEngine.Bounds>((string)o);
					d.GetValue<UnityEngine.Color>((string)o);
					d.GetValue<UnityEngine.Rect>((string)o);
					d.GetValue<UnityEngine.ContactPoint>((string)o);
					d.GetValue<UnityEngine.ContactPoint2D>((string)o);
					d.GetValue<UnityEngine.Collision>((string)o);
					d.GetValue<UnityEngine.Collision2D>((string)o);
					d.GetValue<UnityEngine.RaycastHit>((string)o);
					d.GetValue<UnityEngine.RaycastHit2D>((string)o);
					d.GetValue<UnityEngine.Space>((string)o);
					// Same unqualified name lookup as in the AddVariable block. The entry compiles
					// only while BehaviourPlannerType stays in ParadoxNotion.Internal,
					// ParadoxNotion or the global namespace.
					d.GetValue<BehaviourPlannerType>((string)o);
					d.GetValue<UnityEngine.LayerMask>((string)o);
			}

			/// <summary>
			/// Declares four locals for each of the twenty types: an Action taking the type, a Func
			/// returning it, an IList of it and an IDictionary keyed by string with it as the
			/// value. That makes 80 closed generic types in all. None of the locals is assigned or
			/// read, which C# permits because definite assignment is enforced only on reads. The
			/// method has no statements beyond these declarations.
			/// </summary>
			void CustomSpoof(){

				// Action<bool> closes the one-parameter Action delegate over bool. Each group of
				// four below repeats this pattern with one type.
				System.Action<bool> aotdummy2;
				// Func<bool> is the no-argument Func delegate returning the same type, so the
				// group names both the input and the output delegate shape for bool.
				System.Func<bool> aotdummy3;
				// IList<bool> is the generic list interface, not a concrete list class. It is the
				// interface instantiation over bool that appears here.
				System.Collections.Generic.IList<bool> aotdummy6;
				// The dictionary key is string in every group, and only the value type varies.
				// This matches the string names passed to the blackboard calls in the methods
				// above.
				System.Collections.Generic.IDictionary<string, bool> aotdummy7;

				// The float group has the same four shapes as the bool group. The numbers in the
				// local names have gaps, and nothing reads the names.
				System.Action<float> aotdummy10;
				System.Func<float> aotdummy11;
				System.Collections.Generic.IList<float> aotdummy14;
				System.Collections.Generic.IDictionary<string, float> aotdummy15;

				System.Action<int> aotdummy18;
				System.Func<int> aotdummy19;
				System.Collections.Generic.IList<int> aotdummy22;
				System.Collections.Generic.IDictionary<string, int> aotdummy23;

				// The Vector2 group starts the UnityEngine struct entries. From here on, each
				// group uses the same four shapes in the same order as the bool group.
				System.Action<UnityEngine.Vector2> aotdummy26;
				System.Func<UnityEngine.Vector2> aotdummy27;
				System.Collections.Generic.IList<UnityEngine.Vector2> aotdummy30;
				System.Collections.Generic.IDictionary<string, UnityEngine.Vector2> aotdummy31;

				System.Action<UnityEngine.Vector3> aotdummy34;
				System.Func<UnityEngine.Vector3> aotdummy35;
				System.Collections.Generic.IList<UnityEngine.Vector3> aotdummy38;
				System.Collections.Generic.IDictionary<string, UnityEngine.Vector3> aotdummy39;

				System.Action<UnityEngine.Vector4> aotdummy42;
				System.Func<UnityEngine.Vector4> aotdummy43;
				System.Collections.Generic.IList<UnityEngine.Vector4> aotdummy46;
				System.Collections.Generic.IDictionary<string, UnityEngine.Vector4> aotdummy47;

				// Quaternion group. Like every other entry, it appears in the same relative
				// position as in the four blackboard methods.
				System.Action<UnityEngine.Quaternion> aotdummy50;
				System.Func<UnityEngine.Quaternion> aotdummy51;
				System.Collections.Generic.IList<UnityEngine.Quaternion> aotdummy54;
				System.Collections.Generic.IDictionary<string, UnityEngine.Quaternion> aotdummy55;

				System.Action<UnityEngine.Keyframe> aotdummy58;
				System.Func<UnityEngine.Keyframe> aotdummy59;
				System.Collections.Generic.IList<UnityEngine.Keyframe> aotdummy62;
				System.Collections.Generic.IDictionary<string, UnityEngine.Keyframe> aotdummy63;

				System.Action<UnityEngine.Bounds> aotdummy66;
				System.Func<UnityEngine.Bounds> aotdummy67;
				System.Collections.Generic.IList<UnityEngine.Bounds> aotdummy70;
				System.Collections.Generic.IDictionary<string, UnityEngine.Bounds> aotdummy71;

				System.Action<UnityEngine.Color> aotdummy74;
				System.Func<UnityEngine.Color> aotdummy75;
				System.Collections.Generic.IList<UnityEngine.Color> aotdummy78;
				System.Collections.Generic.IDictionary<string, UnityEngine.Color> aotdummy79;

				System.Action<UnityEngine.Rect> aotdummy82;
				System.Func<UnityEngine.Rect> aotdummy83;
				System.Collections.Generic.IList<UnityEngine.Rect> aotdummy86;
				System.Collections.Generic.IDictionary<string, UnityEngine.Rect> aotdummy87;

				System.Action<UnityEngine.ContactPoint> aotdummy90;
				System.Func<UnityEngine.ContactPoint> aotdummy91;
				System.Collections.Generic.IList<UnityEngine.ContactPoint> aotdummy94;
				System.Collections.Generic.IDictionary<string, UnityEngine.ContactPoint> aotdummy95;

				System.Action<UnityEngine.ContactPoint2D> aotdummy98;
				System.Func<UnityEngine.ContactPoint2D> aotdummy99;
				System.Collections.Generic.IList<UnityEngine.ContactPoint2D> aotdummy102;
				System.Collections.Generic.IDictionary<string, UnityEngine.ContactPoint2D> aotdummy103;

				// The Collision group closes these four generic types over a class type, as the
				// Collision2D group does next. Every other group closes them over a struct or an
				// enum.
				System.Action<UnityEngine.Collision> aotdummy106;
				System.Func<UnityEngine.Collision> aotdummy107;
				System.Collections.Generic.IList<UnityEngine.Collision> aotdummy110;
				System.Collections.Generic.IDictionary<string, UnityEngine.Collision> aotdummy111;

				System.Action<UnityEngine.Collision2D> aotdummy114;
				System.Func<UnityEngine.Collision2D> aotdummy115;
				System.Collections.Generic.IList<UnityEngine.Collision2D> aotdummy118;
				System.Collections.Generic.IDictionary<string, UnityEngine.Collision2D> aotdummy119;

				System.Action<UnityEngine.RaycastHit> aotdummy122;
				System.Func<UnityEngine.RaycastHit> aotdummy123;
				System.Collections.Generic.IList<UnityEngine.RaycastHit> aotdummy126;
				System.Collections.Generic.IDictionary<string, UnityEngine.RaycastHit> aotdummy127;

				System.Action<UnityEngine.RaycastHit2D> aotdummy130;
				System.Func<UnityEngine.RaycastHit2D> aotdummy131;
				System.Collections.Generic.IList<UnityEngine.RaycastHit2D> aotdummy134;
				System.Collections.Generic.IDictionary<string, UnityEngine.RaycastHit2D> aotdummy135;

				// The Space group closes all four shapes over an enum type.
				System.Action<UnityEngine.Space> aotdummy138;
				System.Func<UnityEngine.Space> aotdummy139;
				System.Collections.Generic.IList<UnityEngine.Space> aotdummy142;
				System.Collections.Generic.IDictionary<string, UnityEngine.Space> aotdummy143;

				// The BehaviourPlannerType group depends on the same unqualified name resolution
				// as the blackboard calls, so it breaks together with them if that type moves.
				System.Action<BehaviourPlannerType> aotdummy146;
				System.Func<BehaviourPlannerType> aotdummy147;
				System.Collections.Generic.IList<BehaviourPlannerType> aotdummy150;
				System.Collections.Generic.IDictionary<string, BehaviourPlannerType> aotdummy151;

				// The LayerMask group is the last of the twenty groups. A new type added to
				// coverage needs a fifth-row group of four here, in the same shapes.
				System.Action<UnityEngine.LayerMask> aotdummy154;
				System.Func<UnityEngine.LayerMask> aotdummy155;
				System.Collections.Generic.IList<UnityEngine.LayerMask> aotdummy158;
				System.Collections.Generic.IDictionary<string, UnityEngine.LayerMask> aotdummy159;
			}

			/// <summary>
			/// Each class in this group derives from BBParameter closed over one of the twenty
			/// types and adds no members. Because the derived classes are non-abstract and empty,
			/// BBParameter must have an accessible parameterless constructor and no abstract member
			/// left unimplemented. Otherwise these lines fail to compile. Nested classes without a
			/// modifier are private, so only AOTDummy can name them.
			/// </summary>
			class NodeCanvas_Framework_BBParameter_System_Boolean : NodeCanvas.Framework.BBParameter<System.Boolean>{}
		    class NodeCanvas_Framework_BBParameter_System_Single : NodeCanvas.Framework.BBParameter<System.Single>{}
		    class NodeCanvas_Framework_BBParameter_System_Int32 : NodeCanvas.Framework.BBParameter<System.Int32>{}
		    class NodeCanvas_Framework_BBParameter_UnityEngine_Vector2 : NodeCanvas.Framework.BBParameter<UnityEngine.Vector2>{}
		    class NodeCanvas_Framework_BBParameter_UnityEngine_Vector3 : NodeCanvas.Framework.BBParameter<UnityEngine.Vector3>{}
		    class NodeCanvas_Framework_BBParameter_UnityEngine_Vector4 : NodeCanvas.Framework.BBParameter<UnityEngine.Vector4>{}
		    class NodeCanvas_Framework_BBParameter_UnityEngine_Quaternion : NodeCanvas.Framework.BBParameter<UnityEngine.Quaternion>{}
		    class NodeCanvas_Framework_BBParameter_UnityEngine_Keyframe : NodeCanvas.Framework.BBParameter<UnityEngine.Keyframe>{}
		    class NodeCanvas_Framework_BBParameter_UnityEngine_Bounds : NodeCanvas.Framework.BBParameter<UnityEngine.Bounds>{}
		    class NodeCanvas_Framework_BBParameter_UnityEngine_Color : NodeCanvas.Framework.BBParameter<UnityEngine.Color>{}
		    class NodeCanvas_Framework_BBParameter_UnityEngine_Rect : NodeCanvas.Framework.BBParameter<UnityEngine.Rect>{}
		    class NodeCanvas_Framework_BBParameter_UnityEngine_ContactPoint : NodeCanvas.Framework.BBParameter<UnityEngine.ContactPoint>{}
		    class NodeCanvas_Framework_BBParameter_UnityEngine_ContactPoint2D : NodeCanvas.Framework.BBParameter<UnityEngine.ContactPoint2D>{}
		    /// <summary>
		    /// This derived class closes the same base over a class type, as the Collision2D line
		    /// does. The base therefore accepts both reference and value type arguments.
		    /// </summary>
		    class NodeCanvas_Framework_BBParameter_UnityEngine_Collision : NodeCanvas.Framework.BBParameter<UnityEngine.Collision>{}
		    class NodeCanvas_Framework_BBParameter_UnityEngine_Collision2D : NodeCanvas.Framework.BBParameter<UnityEngine.Collision2D>{}
		    class NodeCanvas_Framework_BBParameter_UnityEngine_RaycastHit : NodeCanvas.Framework.BBParameter<UnityEngine.RaycastHit>{}
		    class NodeCanvas_Framework_BBParameter_UnityEngine_RaycastHit2D : NodeCanvas.Framework.BBParameter<UnityEngine.RaycastHit2D>{}
		    class NodeCanvas_Framework_BBParameter_UnityEngine_Space : NodeCanvas.Framework.BBParameter<UnityEngine.Space>{}
		    /// <summary>
		    /// The base is closed over BehaviourPlannerType through the same unqualified lookup as
		    /// in the methods above. Every group of classes repeats this dependency.
		    /// </summary>
		    class NodeCanvas_Framework_BBParameter_BehaviourPlannerType : NodeCanvas.Framework.BBParameter<BehaviourPlannerType>{}
		    class NodeCanvas_Framework_BBParameter_UnityEngine_LayerMask : NodeCanvas.Framework.BBParameter<UnityEngine.LayerMask>{}
		    /// <summary>
		    /// Twenty empty subclasses of Variable, one per type in the shared order. They compile
		    /// only while Variable can be derived from with no extra code: it must not be sealed,
		    /// must have a parameterless constructor that a nested class here can reach, and must
		    /// leave no abstract member unimplemented.
		    /// </summary>
		    class NodeCanvas_Framework_Variable_System_Boolean : NodeCanvas.Framework.Variable<System.Boolean>{}
		    class NodeCanvas_Framework_Variable_System_Single : NodeCanvas.Framework.Variable<System.Single>{}
		    class NodeCanvas_Framework_Variable_System_Int32 : NodeCanvas.Framework.Variable<System.Int32>{}
		    class NodeCanvas_Framework_Variable_UnityEngine_Vector2 : NodeCanvas.Framework.Variable<UnityEngine.Vector2>{}
		    class NodeCanvas_Framework_Variable_UnityEngine_Vector3 : NodeCanvas.Framework.Variable<UnityEngine.Vector3>{}
		    class NodeCanvas_Framework_Variable_UnityEngine_Vector4 : NodeCanvas.Framework.Variable<UnityEngine.Vector4>{}
		    class NodeCanvas_Framework_Variable_UnityEngine_Quaternion : NodeCanvas.Framework.Variable<UnityEngine.Quaternion>{}
		    class NodeCanvas_Framework_Variable_UnityEngine_Keyframe : NodeCanvas.Framework.Variable<UnityEngine.Keyframe>{}
		    class NodeCanvas_Framework_Variable_UnityEngine_Bounds : NodeCanvas.Framework.Variable<UnityEngine.Bounds>{}
		    class NodeCanvas_Framework_Variable_UnityEngine_Color : NodeCanvas.Framework.Variable<UnityEngine.Color>{}
		    class NodeCanvas_Framework_Variable_UnityEngine_Rect : NodeCanvas.Framework.Variable<UnityEngine.Rect>{}
		    class NodeCanvas_Framework_Variable_UnityEngine_ContactPoint : NodeCanvas.Framework.Variable<UnityEngine.ContactPoint>{}
		    class NodeCanvas_Framework_Variable_UnityEngine_ContactPoint2D : NodeCanvas.Framework.Variable<UnityEngine.ContactPoint2D>{}
		    class NodeCanvas_Framework_Variable_UnityEngine_Collision : NodeCanvas.Framework.Variable<UnityEngine.Collision>{}
		    class NodeCanvas_Framework_Variable_UnityEngine_Collision2D : NodeCanvas.Framework.Variable<UnityEngine.Collision2D>{}
		    class NodeCanvas_Framework_Variable_UnityEngine_RaycastHit : NodeCanvas.Framework.Variable<UnityEngine.RaycastHit>{}
		    class NodeCanvas_Framework_Variable_UnityEngine_RaycastHit2D : NodeCanvas.Framework.Variable<UnityEngine.RaycastHit2D>{}
		    class NodeCanvas_Framework_Variable_UnityEngine_Space : NodeCanvas.Framework.Variable<UnityEngine.Space>{}
		    class NodeCanvas_Framework_Variable_BehaviourPlannerType : NodeCanvas.Framework.Variable<BehaviourPlannerType>{}
		    class NodeCanvas_Framework_Variable_UnityEngine_LayerMask : NodeCanvas.Framework.Variable<UnityEngine.LayerMask>{}
		    /// <summary>
		    /// Twenty empty subclasses of ReflectedAction, in the Framework.Internal namespace, one
		    /// for each type. The same derivation rules apply: if ReflectedAction gains an abstract
		    /// member or loses its reachable parameterless constructor, all twenty lines stop
		    /// compiling together.
		    /// </summary>
		    class NodeCanvas_Framework_Internal_ReflectedAction_System_Boolean : NodeCanvas.Framework.Internal.ReflectedAction<System.Boolean>{}
		    class NodeCanvas_Framework_Internal_ReflectedAction_System_Single : NodeCanvas.Framework.Internal.ReflectedAction<System.Single>{}
		    class NodeCanvas_Framework_Internal_ReflectedAction_System_Int32 : NodeCanvas.Framework.Internal.ReflectedAction<System.Int32>{}
		    class NodeCanvas_Framework_Internal_ReflectedAction_UnityEngine_Vector2 : NodeCanvas.Framework.Internal.ReflectedAction<UnityEngine.Vector2>{}
		    class NodeCanvas_Framework_Internal_ReflectedAction_UnityEngine_Vector3 : NodeCanvas.Framework.Internal.ReflectedAction<UnityEngine.Vector3>{}
		    class NodeCanvas_Framework_Internal_ReflectedAction_UnityEngine_Vector4 : NodeCanvas.Framework.Internal.ReflectedAction<UnityEngine.Vector4>{}
		    class NodeCanvas_Framework_Internal_ReflectedAction_UnityEngine_Quaternion : NodeCanvas.Framework.Internal.ReflectedAction<UnityEngine.Quaternion>{}
		    class NodeCanvas_Framework_Internal_ReflectedAction_UnityEngine_Keyframe : NodeCanvas.Framework.Internal.ReflectedAction<UnityEngine.Keyframe>{}
		    class NodeCanvas_Framework_Internal_ReflectedAction_UnityEngine_Bounds : NodeCanvas.Framework.Internal.ReflectedAction<UnityEngine.Bounds>{}
		    class NodeCanvas_Framework_Internal_ReflectedAction_UnityEngine_Color : NodeCanvas.Framework.Internal.ReflectedAction<UnityEngine.Color>{}
		    class NodeCanvas_Framework_Internal_ReflectedAction_UnityEngine_Rect : NodeCanvas.Framework.Internal.ReflectedAction<UnityEngine.Rect>{}
		    class NodeCanvas_Framework_Internal_ReflectedAction_UnityEngine_ContactPoint : NodeCanvas.Framework.Internal.ReflectedAction<UnityEngine.ContactPoint>{}
		    class NodeCanvas_Framework_Internal_ReflectedAction_UnityEngine_ContactPoint2D : NodeCanvas.Framework.Internal.ReflectedAction<UnityEngine.ContactPoint2D>{}
		    class NodeCanvas_Framework_Internal_ReflectedAction_UnityEngine_Collision : NodeCanvas.Framework.Internal.ReflectedAction<UnityEngine.Collision>{}
		    class NodeCanvas_Framework_Internal_ReflectedAction_UnityEngine_Collision2D : NodeCanvas.Framework.Internal.ReflectedAction<UnityEngine.Collision2D>{}
		    class NodeCanvas_Framework_Internal_ReflectedAction_UnityEngine_RaycastHit : NodeCanvas.Framework.Internal.ReflectedAction<UnityEngine.RaycastHit>{}
		    class NodeCanvas_Framework_Internal_ReflectedAction_UnityEngine_RaycastHit2D : NodeCanvas.Framework.Internal.ReflectedAction<UnityEngine.RaycastHit2D>{}
		    class NodeCanvas_Framework_Internal_ReflectedAction_UnityEngine_Space : NodeCanvas.Framework.Internal.ReflectedAction<UnityEngine.Space>{}
		    class NodeCanvas_Framework_Internal_ReflectedAction_BehaviourPlannerType : NodeCanvas.Framework.Internal.ReflectedAction<BehaviourPlannerType>{}
		    class NodeCanvas_Framework_Internal_ReflectedAction_UnityEngine_LayerMask : NodeCanvas.Framework.Internal.ReflectedAction<UnityEngine.LayerMask>{}
		    /// <summary>
		    /// Twenty empty subclasses of ReflectedFunction, in the same order. Its type parameter
		    /// accepts every entry, from bool through LayerMask, including the class types
		    /// Collision and Collision2D.
		    /// </summary>
		    class NodeCanvas_Framework_Internal_ReflectedFunction_System_Boolean : NodeCanvas.Framework.Internal.ReflectedFunction<System.Boolean>{}
		    class NodeCanvas_Framework_Internal_ReflectedFunction_System_Single : NodeCanvas.Framework.Internal.ReflectedFunction<System.Single>{}
		    class NodeCanvas_Framework_Internal_ReflectedFunction_System_Int32 : NodeCanvas.Framework.Internal.ReflectedFunction<System.Int32>{}
		    class NodeCanvas_Framework_Internal_ReflectedFunction_UnityEngine_Vector2 : NodeCanvas.Framework.Internal.ReflectedFunction<UnityEngine.Vector2>{}
		    class NodeCanvas_Framework_Internal_ReflectedFunction_UnityEngine_Vector3 : NodeCanvas.Framework.Internal.ReflectedFunction<UnityEngine.Vector3>{}
		    class NodeCanvas_Framework_Internal_ReflectedFunction_UnityEngine_Vector4 : NodeCanvas.Framework.Internal.ReflectedFunction<UnityEngine.Vector4>{}
		    class NodeCanvas_Framework_Internal_ReflectedFunction_UnityEngine_Quaternion : NodeCanvas.Framework.Internal.ReflectedFunction<UnityEngine.Quaternion>{}
		    class NodeCanvas_Framework_Internal_ReflectedFunction_UnityEngine_Keyframe : NodeCanvas.Framework.Internal.ReflectedFunction<UnityEngine.Keyframe>{}
		    class NodeCanvas_Framework_Internal_ReflectedFunction_UnityEngine_Bounds : NodeCanvas.Framework.Internal.ReflectedFunction<UnityEngine.Bounds>{}
		    class NodeCanvas_Framework_Internal_ReflectedFunction_UnityEngine_Color : NodeCanvas.Framework.Internal.ReflectedFunction<UnityEngine.Color>{}
		    class NodeCanvas_Framework_Internal_ReflectedFunction_UnityEngine_Rect : NodeCanvas.Framework.Internal.ReflectedFunction<UnityEngine.Rect>{}
		    class NodeCanvas_Framework_Internal_ReflectedFunction_UnityEngine_ContactPoint : NodeCanvas.Framework.Internal.ReflectedFunction<UnityEngine.ContactPoint>{}
		    class NodeCanvas_Framework_Internal_ReflectedFunction_UnityEngine_ContactPoint2D : NodeCanvas.Framework.Internal.ReflectedFunction<UnityEngine.ContactPoint2D>{}
		    class NodeCanvas_Framework_Internal_ReflectedFunction_UnityEngine_Collision : NodeCanvas.Framework.Internal.ReflectedFunction<UnityEngine.Collision>{}
		    class NodeCanvas_Framework_Internal_ReflectedFunction_UnityEngine_Collision2D : NodeCanvas.Framework.Internal.ReflectedFunction<UnityEngine.Collision2D>{}
		    class NodeCanvas_Framework_Internal_ReflectedFunction_UnityEngine_RaycastHit : NodeCanvas.Framework.Internal.ReflectedFunction<UnityEngine.RaycastHit>{}
		    class NodeCanvas_Framework_Internal_ReflectedFunction_UnityEngine_RaycastHit2D : NodeCanvas.Framework.Internal.ReflectedFunction<UnityEngine.RaycastHit2D>{}
		    class NodeCanvas_Framework_Internal_ReflectedFunction_UnityEngine_Space : NodeCanvas.Framework.Internal.ReflectedFunction<UnityEngine.Space>{}
		    class NodeCanvas_Framework_Internal_ReflectedFunction_BehaviourPlannerType : NodeCanvas.Framework.Internal.ReflectedFunction<BehaviourPlannerType>{}
		    class NodeCanvas_Framework_Internal_ReflectedFunction_UnityEngine_LayerMask : NodeCanvas.Framework.Internal.ReflectedFunction<UnityEngine.LayerMask>{}
		    /// <summary>
		    /// Empty subclasses of the AddElementToList action, one per type. Like every group from
		    /// here on, it lives in NodeCanvas.Tasks rather than NodeCanvas.Framework, and the base
		    /// must stay derivable without added members for these lines to compile.
		    /// </summary>
		    class NodeCanvas_Tasks_Actions_AddElementToList_System_Boolean : NodeCanvas.Tasks.Actions.AddElementToList<System.Boolean>{}
		    class NodeCanvas_Tasks_Actions_AddElementToList_System_Single : NodeCanvas.Tasks.Actions.AddElementToList<System.Single>{}
		    class NodeCanvas_Tasks_Actions_AddElementToList_System_Int32 : NodeCanvas.Tasks.Actions.AddElementToList<System.Int32>{}
		    class NodeCanvas_Tasks_Actions_AddElementToList_UnityEngine_Vector2 : NodeCanvas.Tasks.Actions.AddElementToList<UnityEngine.Vector2>{}
		    class NodeCanvas_Tasks_Actions_AddElementToList_UnityEngine_Vector3 : NodeCanvas.Tasks.Actions.AddElementToList<UnityEngine.Vector3>{}
		    class NodeCanvas_Tasks_Actions_AddElementToList_UnityEngine_Vector4 : NodeCanvas.Tasks.Actions.AddElementToList<UnityEngine.Vector4>{}
		    class NodeCanvas_Tasks_Actions_AddElementToList_UnityEngine_Quaternion : NodeCanvas.Tasks.Actions.AddElementToList<UnityEngine.Quaternion>{}
		    class NodeCanvas_Tasks_Actions_AddElementToList_UnityEngine_Keyframe : NodeCanvas.Tasks.Actions.AddElementToList<UnityEngine.Keyframe>{}
		    class NodeCanvas_Tasks_Actions_AddElementToList_UnityEngine_Bounds : NodeCanvas.Tasks.Actions.AddElementToList<UnityEngine.Bounds>{}
		    class NodeCanvas_Tasks_Actions_AddElementToList_UnityEngine_Color : NodeCanvas.Tasks.Actions.AddElementToList<UnityEngine.Color>{}
		    class NodeCanvas_Tasks_Actions_AddElementToList_UnityEngine_Rect : NodeCanvas.Tasks.Actions.AddElementToList<UnityEngine.Rect>{}
		    class NodeCanvas_Tasks_Actions_AddElementToList_UnityEngine_ContactPoint : NodeCanvas.Tasks.Actions.AddElementToList<UnityEngine.ContactPoint>{}
		    class NodeCanvas_Tasks_Actions_AddElementToList_UnityEngine_ContactPoint2D : NodeCanvas.Tasks.Actions.AddElementToList<UnityEngine.ContactPoint2D>{}
		    class NodeCanvas_Tasks_Actions_AddElementToList_UnityEngine_Collision : NodeCanvas.Tasks.Actions.AddElementToList<UnityEngine.Collision>{}
		    class NodeCanvas_Tasks_Actions_AddElementToList_UnityEngine_Collision2D : NodeCanvas.Tasks.Actions.AddElementToList<UnityEngine.Collision2D>{}
		    class NodeCanvas_Tasks_Actions_AddElementToList_UnityEngine_RaycastHit : NodeCanvas.Tasks.Actions.AddElementToList<UnityEngine.RaycastHit>{}
		    class NodeCanvas_Tasks_Actions_AddElementToList_UnityEngine_RaycastHit2D : NodeCanvas.Tasks.Actions.AddElementToList<UnityEngine.RaycastHit2D>{}
		    class NodeCanvas_Tasks_Actions_AddElementToList_UnityEngine_Space : NodeCanvas.Tasks.Actions.AddElementToList<UnityEngine.Space>{}
		    class NodeCanvas_Tasks_Actions_AddElementToList_BehaviourPlannerType : NodeCanvas.Tasks.Actions.AddElementToList<BehaviourPlannerType>{}
		    class NodeCanvas_Tasks_Actions_AddElementToList_UnityEngine_LayerMask : NodeCanvas.Tasks.Actions.AddElementToList<UnityEngine.LayerMask>{}
		    /// <summary>
		    /// Empty subclasses of GetIndexOfElement closed over each of the twenty types. Each one
		    /// is a distinct closed type, so this group alone names twenty instantiations of the
		    /// base.
		    /// </summary>
		    class NodeCanvas_Tasks_Actions_GetIndexOfElement_System_Boolean : NodeCanvas.Tasks.Actions.GetIndexOfElement<System.Boolean>{}
		    class NodeCanvas_Tasks_Actions_GetIndexOfElement_System_Single : NodeCanvas.Tasks.Actions.GetIndexOfElement<System.Single>{}
		    class NodeCanvas_Tasks_Actions_GetIndexOfElement_System_Int32 : NodeCanvas.Tasks.Actions.GetIndexOfElement<System.Int32>{}
		    class NodeCanvas_Tasks_Actions_GetIndexOfElement_UnityEngine_Vector2 : NodeCanvas.Tasks.Actions.GetIndexOfElement<UnityEngine.Vector2>{}
		    class NodeCanvas_Tasks_Actions_GetIndexOfElement_UnityEngine_Vector3 : NodeCanvas.Tasks.Actions.GetIndexOfElement<UnityEngine.Vector3>{}
		    class NodeCanvas_Tasks_Actions_GetIndexOfElement_UnityEngine_Vector4 : NodeCanvas.Tasks.Actions.GetIndexOfElement<UnityEngine.Vector4>{}
		    class NodeCanvas_Tasks_Actions_GetIndexOfElement_UnityEngine_Quaternion : NodeCanvas.Tasks.Actions.GetIndexOfElement<UnityEngine.Quaternion>{}
		    class NodeCanvas_Tasks_Actions_GetIndexOfElement_UnityEngine_Keyframe : NodeCanvas.Tasks.Actions.GetIndexOfElement<UnityEngine.Keyframe>{}
		    class NodeCanvas_Tasks_Actions_GetIndexOfElement_UnityEngine_Bounds : NodeCanvas.Tasks.Actions.GetIndexOfElement<UnityEngine.Bounds>{}
		    class NodeCanvas_Tasks_Actions_GetIndexOfElement_UnityEngine_Color : NodeCanvas.Tasks.Actions.GetIndexOfElement<UnityEngine.Color>{}
		    class NodeCanvas_Tasks_Actions_GetIndexOfElement_UnityEngine_Rect : NodeCanvas.Tasks.Actions.GetIndexOfElement<UnityEngine.Rect>{}
		    class NodeCanvas_Tasks_Actions_GetIndexOfElement_UnityEngine_ContactPoint : NodeCanvas.Tasks.Actions.GetIndexOfElement<UnityEngine.ContactPoint>{}
		    class NodeCanvas_Tasks_Actions_GetIndexOfElement_UnityEngine_ContactPoint2D : NodeCanvas.Tasks.Actions.GetIndexOfElement<UnityEngine.ContactPoint2D>{}
		    class NodeCanvas_Tasks_Actions_GetIndexOfElement_UnityEngine_Collision : NodeCanvas.Tasks.Actions.GetIndexOfElement<UnityEngine.Collision>{}
		    class NodeCanvas_Tasks_Actions_GetIndexOfElement_UnityEngine_Collision2D : NodeCanvas.Tasks.Actions.GetIndexOfElement<UnityEngine.Collision2D>{}
		    class NodeCanvas_Tasks_Actions_GetIndexOfElement_UnityEngine_RaycastHit : NodeCanvas.Tasks.Actions.GetIndexOfElement<UnityEngine.RaycastHit>{}
		    class NodeCanvas_Tasks_Actions_GetIndexOfElement_UnityEngine_RaycastHit2D : NodeCanvas.Tasks.Actions.GetIndexOfElement<UnityEngine.RaycastHit2D>{}
		    class NodeCanvas_Tasks_Actions_GetIndexOfElement_UnityEngine_Space : NodeCanvas.Tasks.Actions.GetIndexOfElement<UnityEngine.Space>{}
		    class NodeCanvas_Tasks_Actions_GetIndexOfElement_BehaviourPlannerType : NodeCanvas.Tasks.Actions.GetIndexOfElement<BehaviourPlannerType>{}
		    class NodeCanvas_Tasks_Actions_GetIndexOfElement_UnityEngine_LayerMask : NodeCanvas.Tasks.Actions.GetIndexOfElement<UnityEngine.LayerMask>{}
		    /// <summary>
		    /// Empty subclasses of InsertElementToList for the twenty types. The group has the same
		    /// length and order as every other group, which lets a missing line be found by
		    /// comparing neighbouring groups.
		    /// </summary>
		    class NodeCanvas_Tasks_Actions_InsertElementToList_System_Boolean : NodeCanvas.Tasks.Actions.InsertElementToList<System.Boolean>{}
		    class NodeCanvas_Tasks_Actions_InsertElementToList_System_Single : NodeCanvas.Tasks.Actions.InsertElementToList<System.Single>{}
		    class NodeCanvas_Tasks_Actions_InsertElementToList_System_Int32 : NodeCanvas.Tasks.Actions.InsertElementToList<System.Int32>{}
		    class NodeCanvas_Tasks_Actions_InsertElementToList_UnityEngine_Vector2 : NodeCanvas.Tasks.Actions.InsertElementToList<UnityEngine.Vector2>{}
		    class NodeCanvas_Tasks_Actions_InsertElementToList_UnityEngine_Vector3 : NodeCanvas.Tasks.Actions.InsertElementToList<UnityEngine.Vector3>{}
		    class NodeCanvas_Tasks_Actions_InsertElementToList_UnityEngine_Vector4 : NodeCanvas.Tasks.Actions.InsertElementToList<UnityEngine.Vector4>{}
		    class NodeCanvas_Tasks_Actions_InsertElementToList_UnityEngine_Quaternion : NodeCanvas.Tasks.Actions.InsertElementToList<UnityEngine.Quaternion>{}
		    class NodeCanvas_Tasks_Actions_InsertElementToList_UnityEngine_Keyframe : NodeCanvas.Tasks.Actions.InsertElementToList<UnityEngine.Keyframe>{}
		    class NodeCanvas_Tasks_Actions_InsertElementToList_UnityEngine_Bounds : NodeCanvas.Tasks.Actions.InsertElementToList<UnityEngine.Bounds>{}
		    class NodeCanvas_Tasks_Actions_InsertElementToList_UnityEngine_Color : NodeCanvas.Tasks.Actions.InsertElementToList<UnityEngine.Color>{}
		    class NodeCanvas_Tasks_Actions_InsertElementToList_UnityEngine_Rect : NodeCanvas.Tasks.Actions.InsertElementToList<UnityEngine.Rect>{}
		    class NodeCanvas_Tasks_Actions_InsertElementToList_UnityEngine_ContactPoint : NodeCanvas.Tasks.Actions.InsertElementToList<UnityEngine.ContactPoint>{}
		    class NodeCanvas_Tasks_Actions_InsertElementToList_UnityEngine_ContactPoint2D : NodeCanvas.Tasks.Actions.InsertElementToList<UnityEngine.ContactPoint2D>{}
		    class NodeCanvas_Tasks_Actions_InsertElementToList_UnityEngine_Collision : NodeCanvas.Tasks.Actions.InsertElementToList<UnityEngine.Collision>{}
		    class NodeCanvas_Tasks_Actions_InsertElementToList_UnityEngine_Collision2D : NodeCanvas.Tasks.Actions.InsertElementToList<UnityEngine.Collision2D>{}
		    class NodeCanvas_Tasks_Actions_InsertElementToList_UnityEngine_RaycastHit : NodeCanvas.Tasks.Actions.InsertElementToList<UnityEngine.RaycastHit>{}
		    class NodeCanvas_Tasks_Actions_InsertElementToList_UnityEngine_RaycastHit2D : NodeCanvas.Tasks.Actions.InsertElementToList<UnityEngine.RaycastHit2D>{}
		    class NodeCanvas_Tasks_Actions_InsertElementToList_UnityEngine_Space : NodeCanvas.Tasks.Actions.InsertElementToList<UnityEngine.Space>{}
		    class NodeCanvas_Tasks_Actions_InsertElementToList_BehaviourPlannerType : NodeCanvas.Tasks.Actions.InsertElementToList<BehaviourPlannerType>{}
		    class NodeCanvas_Tasks_Actions_InsertElementToList_UnityEngine_LayerMask : NodeCanvas.Tasks.Actions.InsertElementToList<UnityEngine.LayerMask>{}
		    /// <summary>
		    /// Empty subclasses of PickListElement for the twenty types. None of them overrides
		    /// anything, so each behaves exactly as its closed base.
		    /// </summary>
		    class NodeCanvas_Tasks_Actions_PickListElement_System_Boolean : NodeCanvas.Tasks.Actions.PickListElement<System.Boolean>{}
		    class NodeCanvas_Tasks_Actions_PickListElement_System_Single : NodeCanvas.Tasks.Actions.PickListElement<System.Single>{}
		    class NodeCanvas_Tasks_Actions_PickListElement_System_Int32 : NodeCanvas.Tasks.Actions.PickListElement<System.Int32>{}
		    class NodeCanvas_Tasks_Actions_PickListElement_UnityEngine_Vector2 : NodeCanvas.Tasks.Actions.PickListElement<UnityEngine.Vector2>{}
		    class NodeCanvas_Tasks_Actions_PickListElement_UnityEngine_Vector3 : NodeCanvas.Tasks.Actions.PickListElement<UnityEngine.Vector3>{}
		    class NodeCanvas_Tasks_Actions_PickListElement_UnityEngine_Vector4 : NodeCanvas.Tasks.Actions.PickListElement<UnityEngine.Vector4>{}
		    class NodeCanvas_Tasks_Actions_PickListElement_UnityEngine_Quaternion : NodeCanvas.Tasks.Actions.PickListElement<UnityEngine.Quaternion>{}
		    class NodeCanvas_Tasks_Actions_PickListElement_UnityEngine_Keyframe : NodeCanvas.Tasks.Actions.PickListElement<UnityEngine.Keyframe>{}
		    class NodeCanvas_Tasks_Actions_PickListElement_UnityEngine_Bounds : NodeCanvas.Tasks.Actions.PickListElement<UnityEngine.Bounds>{}
		    class NodeCanvas_Tasks_Actions_PickListElement_UnityEngine_Color : NodeCanvas.Tasks.Actions.PickListElement<UnityEngine.Color>{}
		    class NodeCanvas_Tasks_Actions_PickListElement_UnityEngine_Rect : NodeCanvas.Tasks.Actions.PickListElement<UnityEngine.Rect>{}
		    class NodeCanvas_Tasks_Actions_PickListElement_UnityEngine_ContactPoint : NodeCanvas.Tasks.Actions.PickListElement<UnityEngine.ContactPoint>{}
		    class NodeCanvas_Tasks_Actions_PickListElement_UnityEngine_ContactPoint2D : NodeCanvas.Tasks.Actions.PickListElement<UnityEngine.ContactPoint2D>{}
		    class NodeCanvas_Tasks_Actions_PickListElement_UnityEngine_Collision : NodeCanvas.Tasks.Actions.PickListElement<UnityEngine.Collision>{}
		    class NodeCanvas_Tasks_Actions_PickListElement_UnityEngine_Collision2D : NodeCanvas.Tasks.Actions.PickListElement<UnityEngine.Collision2D>{}
		    class NodeCanvas_Tasks_Actions_PickListElement_UnityEngine_RaycastHit : NodeCanvas.Tasks.Actions.PickListElement<UnityEngine.RaycastHit>{}
		    class NodeCanvas_Tasks_Actions_PickListElement_UnityEngine_RaycastHit2D : NodeCanvas.Tasks.Actions.PickListElement<UnityEngine.RaycastHit2D>{}
		    class NodeCanvas_Tasks_Actions_PickListElement_UnityEngine_Space : NodeCanvas.Tasks.Actions.PickListElement<UnityEngine.Space>{}
		    class NodeCanvas_Tasks_Actions_PickListElement_BehaviourPlannerType : NodeCanvas.Tasks.Actions.PickListElement<BehaviourPlannerType>{}
		    class NodeCanvas_Tasks_Actions_PickListElement_UnityEngine_LayerMask : NodeCanvas.Tasks.Actions.PickListElement<UnityEngine.LayerMask>{}
		    /// <summary>
		    /// Empty subclasses of PickRandomListElement for the twenty types. Whatever randomness
		    /// the base uses is inherited unchanged, because these classes add no code.
		    /// </summary>
		    class NodeCanvas_Tasks_Actions_PickRandomListElement_System_Boolean : NodeCanvas.Tasks.Actions.PickRandomListElement<System.Boolean>{}
		    class NodeCanvas_Tasks_Actions_PickRandomListElement_System_Single : NodeCanvas.Tasks.Actions.PickRandomListElement<System.Single>{}
		    class NodeCanvas_Tasks_Actions_PickRandomListElement_System_Int32 : NodeCanvas.Tasks.Actions.PickRandomListElement<System.Int32>{}
		    class NodeCanvas_Tasks_Actions_PickRandomListElement_UnityEngine_Vector2 : NodeCanvas.Tasks.Actions.PickRandomListElement<UnityEngine.Vector2>{}
		    class NodeCanvas_Tasks_Actions_PickRandomListElement_UnityEngine_Vector3 : NodeCanvas.Tasks.Actions.PickRandomListElement<UnityEngine.Vector3>{}
		    class NodeCanvas_Tasks_Actions_PickRandomListElement_UnityEngine_Vector4 : NodeCanvas.Tasks.Actions.PickRandomListElement<UnityEngine.Vector4>{}
		    class NodeCanvas_Tasks_Actions_PickRandomListElement_UnityEngine_Quaternion : NodeCanvas.Tasks.Actions.PickRandomListElement<UnityEngine.Quaternion>{}
		    class NodeCanvas_Tasks_Actions_PickRandomListElement_UnityEngine_Keyframe : NodeCanvas.Tasks.Actions.PickRandomListElement<UnityEngine.Keyframe>{}
		    class NodeCanvas_Tasks_Actions_PickRandomListElement_UnityEngine_Bounds : NodeCanvas.Tasks.Actions.PickRandomListElement<UnityEngine.Bounds>{}
		    class NodeCanvas_Tasks_Actions_PickRandomListElement_UnityEngine_Color : NodeCanvas.Tasks.Actions.PickRandomListElement<UnityEngine.Color>{}
		    class NodeCanvas_Tasks_Actions_PickRandomListElement_UnityEngine_Rect : NodeCanvas.Tasks.Actions.PickRandomListElement<UnityEngine.Rect>{}
		    class NodeCanvas_Tasks_Actions_PickRandomListElement_UnityEngine_ContactPoint : NodeCanvas.Tasks.Actions.PickRandomListElement<UnityEngine.ContactPoint>{}
		    class NodeCanvas_Tasks_Actions_PickRandomListElement_UnityEngine_ContactPoint2D : NodeCanvas.Tasks.Actions.PickRandomListElement<UnityEngine.ContactPoint2D>{}
		    class NodeCanvas_Tasks_Actions_PickRandomListElement_UnityEngine_Collision : NodeCanvas.Tasks.Actions.PickRandomListElement<UnityEngine.Collision>{}
		    class NodeCanvas_Tasks_Actions_PickRandomListElement_UnityEngine_Collision2D : NodeCanvas.Tasks.Actions.PickRandomListElement<UnityEngine.Collision2D>{}
		    class NodeCanvas_Tasks_Actions_PickRandomListElement_UnityEngine_RaycastHit : NodeCanvas.Tasks.Actions.PickRandomListElement<UnityEngine.RaycastHit>{}
		    class NodeCanvas_Tasks_Actions_PickRandomListElement_UnityEngine_RaycastHit2D : NodeCanvas.Tasks.Actions.PickRandomListElement<UnityEngine.RaycastHit2D>{}
		    class NodeCanvas_Tasks_Actions_PickRandomListElement_UnityEngine_Space : NodeCanvas.Tasks.Actions.PickRandomListElement<UnityEngine.Space>{}
		    class NodeCanvas_Tasks_Actions_PickRandomListElement_BehaviourPlannerType : NodeCanvas.Tasks.Actions.PickRandomListElement<BehaviourPlannerType>{}
		    class NodeCanvas_Tasks_Actions_PickRandomListElement_UnityEngine_LayerMask : NodeCanvas.Tasks.Actions.PickRandomListElement<UnityEngine.LayerMask>{}
		    /// <summary>
		    /// Empty subclasses of RemoveElementFromList for the twenty types, in the shared order
		    /// from bool to LayerMask.
		    /// </summary>
		    class NodeCanvas_Tasks_Actions_RemoveElementFromList_System_Boolean : NodeCanvas.Tasks.Actions.RemoveElementFromList<System.Boolean>{}
		    class NodeCanvas_Tasks_Actions_RemoveElementFromList_System_Single : NodeCanvas.Tasks.Actions.RemoveElementFromList<System.Single>{}
		    class NodeCanvas_Tasks_Actions_RemoveElementFromList_System_Int32 : NodeCanvas.Tasks.Actions.RemoveElementFromList<System.Int32>{}
		    class NodeCanvas_Tasks_Actions_RemoveElementFromList_UnityEngine_Vector2 : NodeCanvas.Tasks.Actions.RemoveElementFromList<UnityEngine.Vector2>{}
		    class NodeCanvas_Tasks_Actions_RemoveElementFromList_UnityEngine_Vector3 : NodeCanvas.Tasks.Actions.RemoveElementFromList<UnityEngine.Vector3>{}
		    class NodeCanvas_Tasks_Actions_RemoveElementFromList_UnityEngine_Vector4 : NodeCanvas.Tasks.Actions.RemoveElementFromList<UnityEngine.Vector4>{}
		    class NodeCanvas_Tasks_Actions_RemoveElementFromList_UnityEngine_Quaternion : NodeCanvas.Tasks.Actions.RemoveElementFromList<UnityEngine.Quaternion>{}
		    class NodeCanvas_Tasks_Actions_RemoveElementFromList_UnityEngine_Keyframe : NodeCanvas.Tasks.Actions.RemoveElementFromList<UnityEngine.Keyframe>{}
		    class NodeCanvas_Tasks_Actions_RemoveElementFromList_UnityEngine_Bounds : NodeCanvas.Tasks.Actions.RemoveElementFromList<UnityEngine.Bounds>{}
		    class NodeCanvas_Tasks_Actions_RemoveElementFromList_UnityEngine_Color : NodeCanvas.Tasks.Actions.RemoveElementFromList<UnityEngine.Color>{}
		    class NodeCanvas_Tasks_Actions_RemoveElementFromList_UnityEngine_Rect : NodeCanvas.Tasks.Actions.RemoveElementFromList<UnityEngine.Rect>{}
		    class NodeCanvas_Tasks_Actions_RemoveElementFromList_UnityEngine_ContactPoint : NodeCanvas.Tasks.Actions.RemoveElementFromList<UnityEngine.ContactPoint>{}
		    class NodeCanvas_Tasks_Actions_RemoveElementFromList_UnityEngine_ContactPoint2D : NodeCanvas.Tasks.Actions.RemoveElementFromList<UnityEngine.ContactPoint2D>{}
		    class NodeCanvas_Tasks_Actions_RemoveElementFromList_UnityEngine_Collision : NodeCanvas.Tasks.Actions.RemoveElementFromList<UnityEngine.Collision>{}
		    class NodeCanvas_Tasks_Actions_RemoveElementFromList_UnityEngine_Collision2D : NodeCanvas.Tasks.Actions.RemoveElementFromList<UnityEngine.Collision2D>{}
		    class NodeCanvas_Tasks_Actions_RemoveElementFromList_UnityEngine_RaycastHit : NodeCanvas.Tasks.Actions.RemoveElementFromList<UnityEngine.RaycastHit>{}
		    class NodeCanvas_Tasks_Actions_RemoveElementFromList_UnityEngine_RaycastHit2D : NodeCanvas.Tasks.Actions.RemoveElementFromList<UnityEngine.RaycastHit2D>{}
		    class NodeCanvas_Tasks_Actions_RemoveElementFromList_UnityEngine_Space : NodeCanvas.Tasks.Actions.RemoveElementFromList<UnityEngine.Space>{}
		    class NodeCanvas_Tasks_Actions_RemoveElementFromList_BehaviourPlannerType : NodeCanvas.Tasks.Actions.RemoveElementFromList<BehaviourPlannerType>{}
		    class NodeCanvas_Tasks_Actions_RemoveElementFromList_UnityEngine_LayerMask : NodeCanvas.Tasks.Actions.RemoveElementFromList<UnityEngine.LayerMask>{}
		    /// <summary>
		    /// Empty subclasses of the generic SendEvent action for the twenty types. Each closes
		    /// SendEvent over one type, and its only content is the base class.
		    /// </summary>
		    class NodeCanvas_Tasks_Actions_SendEvent_System_Boolean : NodeCanvas.Tasks.Actions.SendEvent<System.Boolean>{}
		    class NodeCanvas_Tasks_Actions_SendEvent_System_Single : NodeCanvas.Tasks.Actions.SendEvent<System.Single>{}
		    class NodeCanvas_Tasks_Actions_SendEvent_System_Int32 : NodeCanvas.Tasks.Actions.SendEvent<System.Int32>{}
		    class NodeCanvas_Tasks_Actions_SendEvent_UnityEngine_Vector2 : NodeCanvas.Tasks.Actions.SendEvent<UnityEngine.Vector2>{}
		    class NodeCanvas_Tasks_Actions_SendEvent_UnityEngine_Vector3 : NodeCanvas.Tasks.Actions.SendEvent<UnityEngine.Vector3>{}
		    class NodeCanvas_Tasks_Actions_SendEvent_UnityEngine_Vector4 : NodeCanvas.Tasks.Actions.SendEvent<UnityEngine.Vector4>{}
		    class NodeCanvas_Tasks_Actions_SendEvent_UnityEngine_Quaternion : NodeCanvas.Tasks.Actions.SendEvent<UnityEngine.Quaternion>{}
		    class NodeCanvas_Tasks_Actions_SendEvent_UnityEngine_Keyframe : NodeCanvas.Tasks.Actions.SendEvent<UnityEngine.Keyframe>{}
		    class NodeCanvas_Tasks_Actions_SendEvent_UnityEngine_Bounds : NodeCanvas.Tasks.Actions.SendEvent<UnityEngine.Bounds>{}
		    class NodeCanvas_Tasks_Actions_SendEvent_UnityEngine_Color : NodeCanvas.Tasks.Actions.SendEvent<UnityEngine.Color>{}
		    class NodeCanvas_Tasks_Actions_SendEvent_UnityEngine_Rect : NodeCanvas.Tasks.Actions.SendEvent<UnityEngine.Rect>{}
		    class NodeCanvas_Tasks_Actions_SendEvent_UnityEngine_ContactPoint : NodeCanvas.Tasks.Actions.SendEvent<UnityEngine.ContactPoint>{}
		    class NodeCanvas_Tasks_Actions_SendEvent_UnityEngine_ContactPoint2D : NodeCanvas.Tasks.Actions.SendEvent<UnityEngine.ContactPoint2D>{}
		    class NodeCanvas_Tasks_Actions_SendEvent_UnityEngine_Collision : NodeCanvas.Tasks.Actions.SendEvent<UnityEngine.Collision>{}
		    class NodeCanvas_Tasks_Actions_SendEvent_UnityEngine_Collision2D : NodeCanvas.Tasks.Actions.SendEvent<UnityEngine.Collision2D>{}
		    class NodeCanvas_Tasks_Actions_SendEvent_UnityEngine_RaycastHit : NodeCanvas.Tasks.Actions.SendEvent<UnityEngine.RaycastHit>{}
		    class NodeCanvas_Tasks_Actions_SendEvent_UnityEngine_RaycastHit2D : NodeCanvas.Tasks.Actions.SendEvent<UnityEngine.RaycastHit2D>{}
		    class NodeCanvas_Tasks_Actions_SendEvent_UnityEngine_Space : NodeCanvas.Tasks.Actions.SendEvent<UnityEngine.Space>{}
		    class NodeCanvas_Tasks_Actions_SendEvent_BehaviourPlannerType : NodeCanvas.Tasks.Actions.SendEvent<BehaviourPlannerType>{}
		    class NodeCanvas_Tasks_Actions_SendEvent_UnityEngine_LayerMask : NodeCanvas.Tasks.Actions.SendEvent<UnityEngine.LayerMask>{}
		    /// <summary>
		    /// Empty subclasses of SendEventToObjects for the twenty types. The base's type
		    /// parameter has no constraint that rules out class, struct or enum arguments, since
		    /// all three kinds appear here.
		    /// </summary>
		    class NodeCanvas_Tasks_Actions_SendEventToObjects_System_Boolean : NodeCanvas.Tasks.Actions.SendEventToObjects<System.Boolean>{}
		    class NodeCanvas_Tasks_Actions_SendEventToObjects_System_Single : NodeCanvas.Tasks.Actions.SendEventToObjects<System.Single>{}
		    class NodeCanvas_Tasks_Actions_SendEventToObjects_System_Int32 : NodeCanvas.Tasks.Actions.SendEventToObjects<System.Int32>{}
		    class NodeCanvas_Tasks_Actions_SendEventToObjects_UnityEngine_Vector2 : NodeCanvas.Tasks.Actions.SendEventToObjects<UnityEngine.Vector2>{}
		    class NodeCanvas_Tasks_Actions_SendEventToObjects_UnityEngine_Vector3 : NodeCanvas.Tasks.Actions.SendEventToObjects<UnityEngine.Vector3>{}
		    class NodeCanvas_Tasks_Actions_SendEventToObjects_UnityEngine_Vector4 : NodeCanvas.Tasks.Actions.SendEventToObjects<UnityEngine.Vector4>{}
		    class NodeCanvas_Tasks_Actions_SendEventToObjects_UnityEngine_Quaternion : NodeCanvas.Tasks.Actions.SendEventToObjects<UnityEngine.Quaternion>{}
		    class NodeCanvas_Tasks_Actions_SendEventToObjects_UnityEngine_Keyframe : NodeCanvas.Tasks.Actions.SendEventToObjects<UnityEngine.Keyframe>{}
		    class NodeCanvas_Tasks_Actions_SendEventToObjects_UnityEngine_Bounds : NodeCanvas.Tasks.Actions.SendEventToObjects<UnityEngine.Bounds>{}
		    class NodeCanvas_Tasks_Actions_SendEventToObjects_UnityEngine_Color : NodeCanvas.Tasks.Actions.SendEventToObjects<UnityEngine.Color>{}
		    class NodeCanvas_Tasks_Actions_SendEventToObjects_UnityEngine_Rect : NodeCanvas.Tasks.Actions.SendEventToObjects<UnityEngine.Rect>{}
		    class NodeCanvas_Tasks_Actions_SendEventToObjects_UnityEngine_ContactPoint : NodeCanvas.Tasks.Actions.SendEventToObjects<UnityEngine.ContactPoint>{}
		    class NodeCanvas_Tasks_Actions_SendEventToObjects_UnityEngine_ContactPoint2D : NodeCanvas.Tasks.Actions.SendEventToObjects<UnityEngine.ContactPoint2D>{}
		    class NodeCanvas_Tasks_Actions_SendEventToObjects_UnityEngine_Collision : NodeCanvas.Tasks.Actions.SendEventToObjects<UnityEngine.Collision>{}
		    class NodeCanvas_Tasks_Actions_SendEventToObjects_UnityEngine_Collision2D : NodeCanvas.Tasks.Actions.SendEventToObjects<UnityEngine.Collision2D>{}
		    class NodeCanvas_Tasks_Actions_SendEventToObjects_UnityEngine_RaycastHit : NodeCanvas.Tasks.Actions.SendEventToObjects<UnityEngine.RaycastHit>{}
		    class NodeCanvas_Tasks_Actions_SendEventToObjects_UnityEngine_RaycastHit2D : NodeCanvas.Tasks.Actions.SendEventToObjects<UnityEngine.RaycastHit2D>{}
		    class NodeCanvas_Tasks_Actions_SendEventToObjects_UnityEngine_Space : NodeCanvas.Tasks.Actions.SendEventToObjects<UnityEngine.Space>{}
		    class NodeCanvas_Tasks_Actions_SendEventToObjects_BehaviourPlannerType : NodeCanvas.Tasks.Actions.SendEventToObjects<BehaviourPlannerType>{}
		    class NodeCanvas_Tasks_Actions_SendEventToObjects_UnityEngine_LayerMask : NodeCanvas.Tasks.Actions.SendEventToObjects<UnityEngine.LayerMask>{}
		    /// <summary>
		    /// Empty subclasses of the generic SendMessage action in NodeCanvas.Tasks.Actions for
		    /// the twenty types. The name is qualified in full on every line, so no using directive
		    /// is needed.
		    /// </summary>
		    class NodeCanvas_Tasks_Actions_SendMessage_System_Boolean : NodeCanvas.Tasks.Actions.SendMessage<System.Boolean>{}
		    class NodeCanvas_Tasks_Actions_SendMessage_System_Single : NodeCanvas.Tasks.Actions.SendMessage<System.Single>{}
		    class NodeCanvas_Tasks_Actions_SendMessage_System_Int32 : NodeCanvas.Tasks.Actions.SendMessage<System.Int32>{}
		    class NodeCanvas_Tasks_Actions_SendMessage_UnityEngine_Vector2 : NodeCanvas.Tasks.Actions.SendMessage<UnityEngine.Vector2>{}
		    class NodeCanvas_Tasks_Actions_SendMessage_UnityEngine_Vector3 : NodeCanvas.Tasks.Actions.SendMessage<UnityEngine.Vector3>{}
		    class NodeCanvas_Tasks_Actions_SendMessage_UnityEngine_Vector4 : NodeCanvas.Tasks.Actions.SendMessage<UnityEngine.Vector4>{}
		    class NodeCanvas_Tasks_Actions_SendMessage_UnityEngine_Quaternion : NodeCanvas.Tasks.Actions.SendMessage<UnityEngine.Quaternion>{}
		    class NodeCanvas_Tasks_Actions_SendMessage_UnityEngine_Keyframe : NodeCanvas.Tasks.Actions.SendMessage<UnityEngine.Keyframe>{}
		    class NodeCanvas_Tasks_Actions_SendMessage_UnityEngine_Bounds : NodeCanvas.Tasks.Actions.SendMessage<UnityEngine.Bounds>{}
		    class NodeCanvas_Tasks_Actions_SendMessage_UnityEngine_Color : NodeCanvas.Tasks.Actions.SendMessage<UnityEngine.Color>{}
		    class NodeCanvas_Tasks_Actions_SendMessage_UnityEngine_Rect : NodeCanvas.Tasks.Actions.SendMessage<UnityEngine.Rect>{}
		    class NodeCanvas_Tasks_Actions_SendMessage_UnityEngine_ContactPoint : NodeCanvas.Tasks.Actions.SendMessage<UnityEngine.ContactPoint>{}
		    class NodeCanvas_Tasks_Actions_SendMessage_UnityEngine_ContactPoint2D : NodeCanvas.Tasks.Actions.SendMessage<UnityEngine.ContactPoint2D>{}
		    class NodeCanvas_Tasks_Actions_SendMessage_UnityEngine_Collision : NodeCanvas.Tasks.Actions.SendMessage<UnityEngine.Collision>{}
		    class NodeCanvas_Tasks_Actions_SendMessage_UnityEngine_Collision2D : NodeCanvas.Tasks.Actions.SendMessage<UnityEngine.Collision2D>{}
		    class NodeCanvas_Tasks_Actions_SendMessage_UnityEngine_RaycastHit : NodeCanvas.Tasks.Actions.SendMessage<UnityEngine.RaycastHit>{}
		    class NodeCanvas_Tasks_Actions_SendMessage_UnityEngine_RaycastHit2D : NodeCanvas.Tasks.Actions.SendMessage<UnityEngine.RaycastHit2D>{}
		    class NodeCanvas_Tasks_Actions_SendMessage_UnityEngine_Space : NodeCanvas.Tasks.Actions.SendMessage<UnityEngine.Space>{}
		    class NodeCanvas_Tasks_Actions_SendMessage_BehaviourPlannerType : NodeCanvas.Tasks.Actions.SendMessage<BehaviourPlannerType>{}
		    class NodeCanvas_Tasks_Actions_SendMessage_UnityEngine_LayerMask : NodeCanvas.Tasks.Actions.SendMessage<UnityEngine.LayerMask>{}
		    /// <summary>
		    /// Empty subclasses of SetListElement for the twenty types, following the same order as
		    /// the four blackboard methods.
		    /// </summary>
		    class NodeCanvas_Tasks_Actions_SetListElement_System_Boolean : NodeCanvas.Tasks.Actions.SetListElement<System.Boolean>{}
		    class NodeCanvas_Tasks_Actions_SetListElement_System_Single : NodeCanvas.Tasks.Actions.SetListElement<System.Single>{}
		    class NodeCanvas_Tasks_Actions_SetListElement_System_Int32 : NodeCanvas.Tasks.Actions.SetListElement<System.Int32>{}
		    class NodeCanvas_Tasks_Actions_SetListElement_UnityEngine_Vector2 : NodeCanvas.Tasks.Actions.SetListElement<UnityEngine.Vector2>{}
		    class NodeCanvas_Tasks_Actions_SetListElement_UnityEngine_Vector3 : NodeCanvas.Tasks.Actions.SetListElement<UnityEngine.Vector3>{}
		    class NodeCanvas_Tasks_Actions_SetListElement_UnityEngine_Vector4 : NodeCanvas.Tasks.Actions.SetListElement<UnityEngine.Vector4>{}
		    class NodeCanvas_Tasks_Actions_SetListElement_UnityEngine_Quaternion : NodeCanvas.Tasks.Actions.SetListElement<UnityEngine.Quaternion>{}
		    class NodeCanvas_Tasks_Actions_SetListElement_UnityEngine_Keyframe : NodeCanvas.Tasks.Actions.SetListElement<UnityEngine.Keyframe>{}
		    class NodeCanvas_Tasks_Actions_SetListElement_UnityEngine_Bounds : NodeCanvas.Tasks.Actions.SetListElement<UnityEngine.Bounds>{}
		    class NodeCanvas_Tasks_Actions_SetListElement_UnityEngine_Color : NodeCanvas.Tasks.Actions.SetListElement<UnityEngine.Color>{}
		    class NodeCanvas_Tasks_Actions_SetListElement_UnityEngine_Rect : NodeCanvas.Tasks.Actions.SetListElement<UnityEngine.Rect>{}
		    class NodeCanvas_Tasks_Actions_SetListElement_UnityEngine_ContactPoint : NodeCanvas.Tasks.Actions.SetListElement<UnityEngine.ContactPoint>{}
		    class NodeCanvas_Tasks_Actions_SetListElement_UnityEngine_ContactPoint2D : NodeCanvas.Tasks.Actions.SetListElement<UnityEngine.ContactPoint2D>{}
		    class NodeCanvas_Tasks_Actions_SetListElement_UnityEngine_Collision : NodeCanvas.Tasks.Actions.SetListElement<UnityEngine.Collision>{}
		    class NodeCanvas_Tasks_Actions_SetListElement_UnityEngine_Collision2D : NodeCanvas.Tasks.Actions.SetListElement<UnityEngine.Collision2D>{}
		    class NodeCanvas_Tasks_Actions_SetListElement_UnityEngine_RaycastHit : NodeCanvas.Tasks.Actions.SetListElement<UnityEngine.RaycastHit>{}
		    class NodeCanvas_Tasks_Actions_SetListElement_UnityEngine_RaycastHit2D : NodeCanvas.Tasks.Actions.SetListElement<UnityEngine.RaycastHit2D>{}
		    class NodeCanvas_Tasks_Actions_SetListElement_UnityEngine_Space : NodeCanvas.Tasks.Actions.SetListElement<UnityEngine.Space>{}
		    class NodeCanvas_Tasks_Actions_SetListElement_BehaviourPlannerType : NodeCanvas.Tasks.Actions.SetListElement<BehaviourPlannerType>{}
		    class NodeCanvas_Tasks_Actions_SetListElement_UnityEngine_LayerMask : NodeCanvas.Tasks.Actions.SetListElement<UnityEngine.LayerMask>{}
		    /// <summary>
		    /// Empty subclasses of SetVariable for the twenty types. This is the last group taken
		    /// from NodeCanvas.Tasks.Actions.
		    /// </summary>
		    class NodeCanvas_Tasks_Actions_SetVariable_System_Boolean : NodeCanvas.Tasks.Actions.SetVariable<System.Boolean>{}
		    class NodeCanvas_Tasks_Actions_SetVariable_System_Single : NodeCanvas.Tasks.Actions.SetVariable<System.Single>{}
		    class NodeCanvas_Tasks_Actions_SetVariable_System_Int32 : NodeCanvas.Tasks.Actions.SetVariable<System.Int32>{}
		    class NodeCanvas_Tasks_Actions_SetVariable_UnityEngine_Vector2 : NodeCanvas.Tasks.Actions.SetVariable<UnityEngine.Vector2>{}
		    class NodeCanvas_Tasks_Actions_SetVariable_UnityEngine_Vector3 : NodeCanvas.Tasks.Actions.SetVariable<UnityEngine.Vector3>{}
		    class NodeCanvas_Tasks_Actions_SetVariable_UnityEngine_Vector4 : NodeCanvas.Tasks.Actions.SetVariable<UnityEngine.Vector4>{}
		    class NodeCanvas_Tasks_Actions_SetVariable_UnityEngine_Quaternion : NodeCanvas.Tasks.Actions.SetVariable<UnityEngine.Quaternion>{}
		    class NodeCanvas_Tasks_Actions_SetVariable_UnityEngine_Keyframe : NodeCanvas.Tasks.Actions.SetVariable<UnityEngine.Keyframe>{}
		    class NodeCanvas_Tasks_Actions_SetVariable_UnityEngine_Bounds : NodeCanvas.Tasks.Actions.SetVariable<UnityEngine.Bounds>{}
		    class NodeCanvas_Tasks_Actions_SetVariable_UnityEngine_Color : NodeCanvas.Tasks.Actions.SetVariable<UnityEngine.Color>{}
		    class NodeCanvas_Tasks_Actions_SetVariable_UnityEngine_Rect : NodeCanvas.Tasks.Actions.SetVariable<UnityEngine.Rect>{}
		    class NodeCanvas_Tasks_Actions_SetVariable_UnityEngine_ContactPoint : NodeCanvas.Tasks.Actions.SetVariable<UnityEngine.ContactPoint>{}
		    class NodeCanvas_Tasks_Actions_SetVariable_UnityEngine_ContactPoint2D : NodeCanvas.Tasks.Actions.SetVariable<UnityEngine.ContactPoint2D>{}
		    class NodeCanvas_Tasks_Actions_SetVariable_UnityEngine_Collision : NodeCanvas.Tasks.Actions.SetVariable<UnityEngine.Collision>{}
		    class NodeCanvas_Tasks_Actions_SetVariable_UnityEngine_Collision2D : NodeCanvas.Tasks.Actions.SetVariable<UnityEngine.Collision2D>{}
		    class NodeCanvas_Tasks_Actions_SetVariable_UnityEngine_RaycastHit : NodeCanvas.Tasks.Actions.SetVariable<UnityEngine.RaycastHit>{}
		    class NodeCanvas_Tasks_Actions_SetVariable_UnityEngine_RaycastHit2D : NodeCanvas.Tasks.Actions.SetVariable<UnityEngine.RaycastHit2D>{}
		    class NodeCanvas_Tasks_Actions_SetVariable_UnityEngine_Space : NodeCanvas.Tasks.Actions.SetVariable<UnityEngine.Space>{}
		    class NodeCanvas_Tasks_Actions_SetVariable_BehaviourPlannerType : NodeCanvas.Tasks.Actions.SetVariable<BehaviourPlannerType>{}
		    class NodeCanvas_Tasks_Actions_SetVariable_UnityEngine_LayerMask : NodeCanvas.Tasks.Actions.SetVariable<UnityEngine.LayerMask>{}
		    /// <summary>
		    /// Empty subclasses of CheckCSharpEvent for the twenty types. This is the first of six
		    /// groups drawn from NodeCanvas.Tasks.Conditions rather than Actions, and the same
		    /// derivation rules apply to each of them.
		    /// </summary>
		    class NodeCanvas_Tasks_Conditions_CheckCSharpEvent_System_Boolean : NodeCanvas.Tasks.Conditions.CheckCSharpEvent<System.Boolean>{}
		    class NodeCanvas_Tasks_Conditions_CheckCSharpEvent_System_Single : NodeCanvas.Tasks.Conditions.CheckCSharpEvent<System.Single>{}
		    class NodeCanvas_Tasks_Conditions_CheckCSharpEvent_System_Int32 : NodeCanvas.Tasks.Conditions.CheckCSharpEvent<System.Int32>{}
		    class NodeCanvas_Tasks_Conditions_CheckCSharpEvent_UnityEngine_Vector2 : NodeCanvas.Tasks.Conditions.CheckCSharpEvent<UnityEngine.Vector2>{}
		    class NodeCanvas_Tasks_Conditions_CheckCSharpEvent_UnityEngine_Vector3 : NodeCanvas.Tasks.Conditions.CheckCSharpEvent<UnityEngine.Vector3>{}
		    class NodeCanvas_Tasks_Conditions_CheckCSharpEvent_UnityEngine_Vector4 : NodeCanvas.Tasks.Conditions.CheckCSharpEvent<UnityEngine.Vector4>{}
		    class NodeCanvas_Tasks_Conditions_CheckCSharpEvent_UnityEngine_Quaternion : NodeCanvas.Tasks.Conditions.CheckCSharpEvent<UnityEngine.Quaternion>{}
		    class NodeCanvas_Tasks_Conditions_CheckCSharpEvent_UnityEngine_Keyframe : NodeCanvas.Tasks.Conditions.CheckCSharpEvent<UnityEngine.Keyframe>{}
		    class NodeCanvas_Tasks_Conditions_CheckCSharpEvent_UnityEngine_Bounds : NodeCanvas.Tasks.Conditions.CheckCSharpEvent<UnityEngine.Bounds>{}
		    class NodeCanvas_Tasks_Conditions_CheckCSharpEvent_UnityEngine_Color : NodeCanvas.Tasks.Conditions.CheckCSharpEvent<UnityEngine.Color>{}
		    class NodeCanvas_Tasks_Conditions_CheckCSharpEvent_UnityEngine_Rect : NodeCanvas.Tasks.Conditions.CheckCSharpEvent<UnityEngine.Rect>{}
		    class NodeCanvas_Tasks_Conditions_CheckCSharpEvent_UnityEngine_ContactPoint : NodeCanvas.Tasks.Conditions.CheckCSharpEvent<UnityEngine.ContactPoint>{}
		    class NodeCanvas_Tasks_Conditions_CheckCSharpEvent_UnityEngine_ContactPoint2D : NodeCanvas.Tasks.Conditions.CheckCSharpEvent<UnityEngine.ContactPoint2D>{}
		    class NodeCanvas_Tasks_Conditions_CheckCSharpEvent_UnityEngine_Collision : NodeCanvas.Tasks.Conditions.CheckCSharpEvent<UnityEngine.Collision>{}
		    class NodeCanvas_Tasks_Conditions_CheckCSharpEvent_UnityEngine_Collision2D : NodeCanvas.Tasks.Conditions.CheckCSharpEvent<UnityEngine.Collision2D>{}
		    class NodeCanvas_Tasks_Conditions_CheckCSharpEvent_UnityEngine_RaycastHit : NodeCanvas.Tasks.Conditions.CheckCSharpEvent<UnityEngine.RaycastHit>{}
		    class NodeCanvas_Tasks_Conditions_CheckCSharpEvent_UnityEngine_RaycastHit2D : NodeCanvas.Tasks.Conditions.CheckCSharpEvent<UnityEngine.RaycastHit2D>{}
		    class NodeCanvas_Tasks_Conditions_CheckCSharpEvent_UnityEngine_Space : NodeCanvas.Tasks.Conditions.CheckCSharpEvent<UnityEngine.Space>{}
		    class NodeCanvas_Tasks_Conditions_CheckCSharpEvent_BehaviourPlannerType : NodeCanvas.Tasks.Conditions.CheckCSharpEvent<BehaviourPlannerType>{}
		    class NodeCanvas_Tasks_Conditions_CheckCSharpEvent_UnityEngine_LayerMask : NodeCanvas.Tasks.Conditions.CheckCSharpEvent<UnityEngine.LayerMask>{}
		    /// <summary>
		    /// Empty subclasses of CheckEvent for the twenty types. Each is a separate closed type,
		    /// even though every class body is empty.
		    /// </summary>
		    class NodeCanvas_Tasks_Conditions_CheckEvent_System_Boolean : NodeCanvas.Tasks.Conditions.CheckEvent<System.Boolean>{}
		    class NodeCanvas_Tasks_Conditions_CheckEvent_System_Single : NodeCanvas.Tasks.Conditions.CheckEvent<System.Single>{}
		    class NodeCanvas_Tasks_Conditions_CheckEvent_System_Int32 : NodeCanvas.Tasks.Conditions.CheckEvent<System.Int32>{}
		    class NodeCanvas_Tasks_Conditions_CheckEvent_UnityEngine_Vector2 : NodeCanvas.Tasks.Conditions.CheckEvent<UnityEngine.Vector2>{}
		    class NodeCanvas_Tasks_Conditions_CheckEvent_UnityEngine_Vector3 : NodeCanvas.Tasks.Conditions.CheckEvent<UnityEngine.Vector3>{}
		    class NodeCanvas_Tasks_Conditions_CheckEvent_UnityEngine_Vector4 : NodeCanvas.Tasks.Conditions.CheckEvent<UnityEngine.Vector4>{}
		    class NodeCanvas_Tasks_Conditions_CheckEvent_UnityEngine_Quaternion : NodeCanvas.Tasks.Conditions.CheckEvent<UnityEngine.Quaternion>{}
		    class NodeCanvas_Tasks_Conditions_CheckEvent_UnityEngine_Keyframe : NodeCanvas.Tasks.Conditions.CheckEvent<UnityEngine.Keyframe>{}
		    class NodeCanvas_Tasks_Conditions_CheckEvent_UnityEngine_Bounds : NodeCanvas.Tasks.Conditions.CheckEvent<UnityEngine.Bounds>{}
		    class NodeCanvas_Tasks_Conditions_CheckEvent_UnityEngine_Color : NodeCanvas.Tasks.Conditions.CheckEvent<UnityEngine.Color>{}
		    class NodeCanvas_Tasks_Conditions_CheckEvent_UnityEngine_Rect : NodeCanvas.Tasks.Conditions.CheckEvent<UnityEngine.Rect>{}
		    class NodeCanvas_Tasks_Conditions_CheckEvent_UnityEngine_ContactPoint : NodeCanvas.Tasks.Conditions.CheckEvent<UnityEngine.ContactPoint>{}
		    class NodeCanvas_Tasks_Conditions_CheckEvent_UnityEngine_ContactPoint2D : NodeCanvas.Tasks.Conditions.CheckEvent<UnityEngine.ContactPoint2D>{}
		    class NodeCanvas_Tasks_Conditions_CheckEvent_UnityEngine_Collision : NodeCanvas.Tasks.Conditions.CheckEvent<UnityEngine.Collision>{}
		    class NodeCanvas_Tasks_Conditions_CheckEvent_UnityEngine_Collision2D : NodeCanvas.Tasks.Conditions.CheckEvent<UnityEngine.Collision2D>{}
		    class NodeCanvas_Tasks_Conditions_CheckEvent_UnityEngine_RaycastHit : NodeCanvas.Tasks.Conditions.CheckEvent<UnityEngine.RaycastHit>{}
		    class NodeCanvas_Tasks_Conditions_CheckEvent_UnityEngine_RaycastHit2D : NodeCanvas.Tasks.Conditions.CheckEvent<UnityEngine.RaycastHit2D>{}
		    class NodeCanvas_Tasks_Conditions_CheckEvent_UnityEngine_Space : NodeCanvas.Tasks.Conditions.CheckEvent<UnityEngine.Space>{}
		    class NodeCanvas_Tasks_Conditions_CheckEvent_BehaviourPlannerType : NodeCanvas.Tasks.Conditions.CheckEvent<BehaviourPlannerType>{}
		    class NodeCanvas_Tasks_Conditions_CheckEvent_UnityEngine_LayerMask : NodeCanvas.Tasks.Conditions.CheckEvent<UnityEngine.LayerMask>{}
		    /// <summary>
		    /// Empty subclasses of CheckEventValue for the twenty types. Because the derived
		    /// classes declare nothing, any abstract member added to CheckEventValue would break
		    /// all twenty lines at once.
		    /// </summary>
		    class NodeCanvas_Tasks_Conditions_CheckEventValue_System_Boolean : NodeCanvas.Tasks.Conditions.CheckEventValue<System.Boolean>{}
		    class NodeCanvas_Tasks_Conditions_CheckEventValue_System_Single : NodeCanvas.Tasks.Conditions.CheckEventValue<System.Single>{}
		    class NodeCanvas_Tasks_Conditions_CheckEventValue_System_Int32 : NodeCanvas.Tasks.Conditions.CheckEventValue<System.Int32>{}
		    class NodeCanvas_Tasks_Conditions_CheckEventValue_UnityEngine_Vector2 : NodeCanvas.Tasks.Conditions.CheckEventValue<UnityEngine.Vector2>{}
		    class NodeCanvas_Tasks_Conditions_CheckEventValue_UnityEngine_Vector3 : NodeCanvas.Tasks.Conditions.CheckEventValue<UnityEngine.Vector3>{}
		    class NodeCanvas_Tasks_Conditions_CheckEventValue_UnityEngine_Vector4 : NodeCanvas.Tasks.Conditions.CheckEventValue<UnityEngine.Vector4>{}
		    class NodeCanvas_Tasks_Conditions_CheckEventValue_UnityEngine_Quaternion : NodeCanvas.Tasks.Conditions.CheckEventValue<UnityEngine.Quaternion>{}
		    class NodeCanvas_Tasks_Conditions_CheckEventValue_UnityEngine_Keyframe : NodeCanvas.Tasks.Conditions.CheckEventValue<UnityEngine.Keyframe>{}
		    class NodeCanvas_Tasks_Conditions_CheckEventValue_UnityEngine_Bounds : NodeCanvas.Tasks.Conditions.CheckEventValue<UnityEngine.Bounds>{}
		    class NodeCanvas_Tasks_Conditions_CheckEventValue_UnityEngine_Color : NodeCanvas.Tasks.Conditions.CheckEventValue<UnityEngine.Color>{}
		    class NodeCanvas_Tasks_Conditions_CheckEventValue_UnityEngine_Rect : NodeCanvas.Tasks.Conditions.CheckEventValue<UnityEngine.Rect>{}
		    class NodeCanvas_Tasks_Conditions_CheckEventValue_UnityEngine_ContactPoint : NodeCanvas.Tasks.Conditions.CheckEventValue<UnityEngine.ContactPoint>{}
		    class NodeCanvas_Tasks_Conditions_CheckEventValue_UnityEngine_ContactPoint2D : NodeCanvas.Tasks.Conditions.CheckEventValue<UnityEngine.ContactPoint2D>{}
		    class NodeCanvas_Tasks_Conditions_CheckEventValue_UnityEngine_Collision : NodeCanvas.Tasks.Conditions.CheckEventValue<UnityEngine.Collision>{}
		    class NodeCanvas_Tasks_Conditions_CheckEventValue_UnityEngine_Collision2D : NodeCanvas.Tasks.Conditions.CheckEventValue<UnityEngine.Collision2D>{}
		    class NodeCanvas_Tasks_Conditions_CheckEventValue_UnityEngine_RaycastHit : NodeCanvas.Tasks.Conditions.CheckEventValue<UnityEngine.RaycastHit>{}
		    class NodeCanvas_Tasks_Conditions_CheckEventValue_UnityEngine_RaycastHit2D : NodeCanvas.Tasks.Conditions.CheckEventValue<UnityEngine.RaycastHit2D>{}
		    class NodeCanvas_Tasks_Conditions_CheckEventValue_UnityEngine_Space : NodeCanvas.Tasks.Conditions.CheckEventValue<UnityEngine.Space>{}
		    class NodeCanvas_Tasks_Conditions_CheckEventValue_BehaviourPlannerType : NodeCanvas.Tasks.Conditions.CheckEventValue<BehaviourPlannerType>{}
		    class NodeCanvas_Tasks_Conditions_CheckEventValue_UnityEngine_LayerMask : NodeCanvas.Tasks.Conditions.CheckEventValue<UnityEngine.LayerMask>{}
		    /// <summary>
		    /// Empty subclasses of CheckStaticCSharpEvent for the twenty types, in the same order
		    /// and with the same count as CheckCSharpEvent above.
		    /// </summary>
		    class NodeCanvas_Tasks_Conditions_CheckStaticCSharpEvent_System_Boolean : NodeCanvas.Tasks.Conditions.CheckStaticCSharpEvent<System.Boolean>{}
		    class NodeCanvas_Tasks_Conditions_CheckStaticCSharpEvent_System_Single : NodeCanvas.Tasks.Conditions.CheckStaticCSharpEvent<System.Single>{}
		    class NodeCanvas_Tasks_Conditions_CheckStaticCSharpEvent_System_Int32 : NodeCanvas.Tasks.Conditions.CheckStaticCSharpEvent<System.Int32>{}
		    class NodeCanvas_Tasks_Conditions_CheckStaticCSharpEvent_UnityEngine_Vector2 : NodeCanvas.Tasks.Conditions.CheckStaticCSharpEvent<UnityEngine.Vector2>{}
		    class NodeCanvas_Tasks_Conditions_CheckStaticCSharpEvent_UnityEngine_Vector3 : NodeCanvas.Tasks.Conditions.CheckStaticCSharpEvent<UnityEngine.Vector3>{}
		    class NodeCanvas_Tasks_Conditions_CheckStaticCSharpEvent_UnityEngine_Vector4 : NodeCanvas.Tasks.Conditions.CheckStaticCSharpEvent<UnityEngine.Vector4>{}
		    class NodeCanvas_Tasks_Conditions_CheckStaticCSharpEvent_UnityEngine_Quaternion : NodeCanvas.Tasks.Conditions.CheckStaticCSharpEvent<UnityEngine.Quaternion>{}
		    class NodeCanvas_Tasks_Conditions_CheckStaticCSharpEvent_UnityEngine_Keyframe : NodeCanvas.Tasks.Conditions.CheckStaticCSharpEvent<UnityEngine.Keyframe>{}
		    class NodeCanvas_Tasks_Conditions_CheckStaticCSharpEvent_UnityEngine_Bounds : NodeCanvas.Tasks.Conditions.CheckStaticCSharpEvent<UnityEngine.Bounds>{}
		    class NodeCanvas_Tasks_Conditions_CheckStaticCSharpEvent_UnityEngine_Color : NodeCanvas.Tasks.Conditions.CheckStaticCSharpEvent<UnityEngine.Color>{}
		    class NodeCanvas_Tasks_Conditions_CheckStaticCSharpEvent_UnityEngine_Rect : NodeCanvas.Tasks.Conditions.CheckStaticCSharpEvent<UnityEngine.Rect>{}
		    class NodeCanvas_Tasks_Conditions_CheckStaticCSharpEvent_UnityEngine_ContactPoint : NodeCanvas.Tasks.Conditions.CheckStaticCSharpEvent<UnityEngine.ContactPoint>{}
		    class NodeCanvas_Tasks_Conditions_CheckStaticCSharpEvent_UnityEngine_ContactPoint2D : NodeCanvas.Tasks.Conditions.CheckStaticCSharpEvent<UnityEngine.ContactPoint2D>{}
		    class NodeCanvas_Tasks_Conditions_CheckStaticCSharpEvent_UnityEngine_Collision : NodeCanvas.Tasks.Conditions.CheckStaticCSharpEvent<UnityEngine.Collision>{}
		    class NodeCanvas_Tasks_Conditions_CheckStaticCSharpEvent_UnityEngine_Collision2D : NodeCanvas.Tasks.Conditions.CheckStaticCSharpEvent<UnityEngine.Collision2D>{}
		    class NodeCanvas_Tasks_Conditions_CheckStaticCSharpEvent_UnityEngine_RaycastHit : NodeCanvas.Tasks.Conditions.CheckStaticCSharpEvent<UnityEngine.RaycastHit>{}
		    class NodeCanvas_Tasks_Conditions_CheckStaticCSharpEvent_UnityEngine_RaycastHit2D : NodeCanvas.Tasks.Conditions.CheckStaticCSharpEvent<UnityEngine.RaycastHit2D>{}
		    class NodeCanvas_Tasks_Conditions_CheckStaticCSharpEvent_UnityEngine_Space : NodeCanvas.Tasks.Conditions.CheckStaticCSharpEvent<UnityEngine.Space>{}
		    class NodeCanvas_Tasks_Conditions_CheckStaticCSharpEvent_BehaviourPlannerType : NodeCanvas.Tasks.Conditions.CheckStaticCSharpEvent<BehaviourPlannerType>{}
		    class NodeCanvas_Tasks_Conditions_CheckStaticCSharpEvent_UnityEngine_LayerMask : NodeCanvas.Tasks.Conditions.CheckStaticCSharpEvent<UnityEngine.LayerMask>{}
		    /// <summary>
		    /// Empty subclasses of CheckVariable for the twenty types. Together with the
		    /// SetVariable group and the blackboard calls, every type is named both on the setting
		    /// side and on the checking side.
		    /// </summary>
		    class NodeCanvas_Tasks_Conditions_CheckVariable_System_Boolean : NodeCanvas.Tasks.Conditions.CheckVariable<System.Boolean>{}
		    class NodeCanvas_Tasks_Conditions_CheckVariable_System_Single : NodeCanvas.Tasks.Conditions.CheckVariable<System.Single>{}
		    class NodeCanvas_Tasks_Conditions_CheckVariable_System_Int32 : NodeCanvas.Tasks.Conditions.CheckVariable<System.Int32>{}
		    class NodeCanvas_Tasks_Conditions_CheckVariable_UnityEngine_Vector2 : NodeCanvas.Tasks.Conditions.CheckVariable<UnityEngine.Vector2>{}
		    class NodeCanvas_Tasks_Conditions_CheckVariable_UnityEngine_Vector3 : NodeCanvas.Tasks.Conditions.CheckVariable<UnityEngine.Vector3>{}
		    class NodeCanvas_Tasks_Conditions_CheckVariable_UnityEngine_Vector4 : NodeCanvas.Tasks.Conditions.CheckVariable<UnityEngine.Vector4>{}
		    class NodeCanvas_Tasks_Conditions_CheckVariable_UnityEngine_Quaternion : NodeCanvas.Tasks.Conditions.CheckVariable<UnityEngine.Quaternion>{}
		    class NodeCanvas_Tasks_Conditions_CheckVariable_UnityEngine_Keyframe : NodeCanvas.Tasks.Conditions.CheckVariable<UnityEngine.Keyframe>{}
		    class NodeCanvas_Tasks_Conditions_CheckVariable_UnityEngine_Bounds : NodeCanvas.Tasks.Conditions.CheckVariable<UnityEngine.Bounds>{}
		    class NodeCanvas_Tasks_Conditions_CheckVariable_UnityEngine_Color : NodeCanvas.Tasks.Conditions.CheckVariable<UnityEngine.Color>{}
		    class NodeCanvas_Tasks_Conditions_CheckVariable_UnityEngine_Rect : NodeCanvas.Tasks.Conditions.CheckVariable<UnityEngine.Rect>{}
		    class NodeCanvas_Tasks_Conditions_CheckVariable_UnityEngine_ContactPoint : NodeCanvas.Tasks.Conditions.CheckVariable<UnityEngine.ContactPoint>{}
		    class NodeCanvas_Tasks_Conditions_CheckVariable_UnityEngine_ContactPoint2D : NodeCanvas.Tasks.Conditions.CheckVariable<UnityEngine.ContactPoint2D>{}
		    class NodeCanvas_Tasks_Conditions_CheckVariable_UnityEngine_Collision : NodeCanvas.Tasks.Conditions.CheckVariable<UnityEngine.Collision>{}
		    class NodeCanvas_Tasks_Conditions_CheckVariable_UnityEngine_Collision2D : NodeCanvas.Tasks.Conditions.CheckVariable<UnityEngine.Collision2D>{}
		    class NodeCanvas_Tasks_Conditions_CheckVariable_UnityEngine_RaycastHit : NodeCanvas.Tasks.Conditions.CheckVariable<UnityEngine.RaycastHit>{}
		    class NodeCanvas_Tasks_Conditions_CheckVariable_UnityEngine_RaycastHit2D : NodeCanvas.Tasks.Conditions.CheckVariable<UnityEngine.RaycastHit2D>{}
		    class NodeCanvas_Tasks_Conditions_CheckVariable_UnityEngine_Space : NodeCanvas.Tasks.Conditions.CheckVariable<UnityEngine.Space>{}
		    class NodeCanvas_Tasks_Conditions_CheckVariable_BehaviourPlannerType : NodeCanvas.Tasks.Conditions.CheckVariable<BehaviourPlannerType>{}
		    class NodeCanvas_Tasks_Conditions_CheckVariable_UnityEngine_LayerMask : NodeCanvas.Tasks.Conditions.CheckVariable<UnityEngine.LayerMask>{}
		    /// <summary>
		    /// Empty subclasses of ListContainsElement for the twenty types. This is the last
		    /// group, making 21 groups of 20 and 420 nested classes in all. A type added to
		    /// coverage needs one more line in each group, placed after LayerMask.
		    /// </summary>
		    class NodeCanvas_Tasks_Conditions_ListContainsElement_System_Boolean : NodeCanvas.Tasks.Conditions.ListContainsElement<System.Boolean>{}
		    class NodeCanvas_Tasks_Conditions_ListContainsElement_System_Single : NodeCanvas.Tasks.Conditions.ListContainsElement<System.Single>{}
		    class NodeCanvas_Tasks_Conditions_ListContainsElement_System_Int32 : NodeCanvas.Tasks.Conditions.ListContainsElement<System.Int32>{}
		    class NodeCanvas_Tasks_Conditions_ListContainsElement_UnityEngine_Vector2 : NodeCanvas.Tasks.Conditions.ListContainsElement<UnityEngine.Vector2>{}
		    class NodeCanvas_Tasks_Conditions_ListContainsElement_UnityEngine_Vector3 : NodeCanvas.Tasks.Conditions.ListContainsElement<UnityEngine.Vector3>{}
		    class NodeCanvas_Tasks_Conditions_ListContainsElement_UnityEngine_Vector4 : NodeCanvas.Tasks.Conditions.ListContainsElement<UnityEngine.Vector4>{}
		    class NodeCanvas_Tasks_Conditions_ListContainsElement_UnityEngine_Quaternion : NodeCanvas.Tasks.Conditions.ListContainsElement<UnityEngine.Quaternion>{}
		    class NodeCanvas_Tasks_Conditions_ListContainsElement_UnityEngine_Keyframe : NodeCanvas.Tasks.Conditions.ListContainsElement<UnityEngine.Keyframe>{}
		    class NodeCanvas_Tasks_Conditions_ListContainsElement_UnityEngine_Bounds : NodeCanvas.Tasks.Conditions.ListContainsElement<UnityEngine.Bounds>{}
		    class NodeCanvas_Tasks_Conditions_ListContainsElement_UnityEngine_Color : NodeCanvas.Tasks.Conditions.ListContainsElement<UnityEngine.Color>{}
		    class NodeCanvas_Tasks_Conditions_ListContainsElement_UnityEngine_Rect : NodeCanvas.Tasks.Conditions.ListContainsElement<UnityEngine.Rect>{}
		    class NodeCanvas_Tasks_Conditions_ListContainsElement_UnityEngine_ContactPoint : NodeCanvas.Tasks.Conditions.ListContainsElement<UnityEngine.ContactPoint>{}
		    class NodeCanvas_Tasks_Conditions_ListContainsElement_UnityEngine_ContactPoint2D : NodeCanvas.Tasks.Conditions.ListContainsElement<UnityEngine.ContactPoint2D>{}
		    /// <summary>
		    /// Collision is the class-typed entry in this last group too, so ListContainsElement
		    /// also accepts reference type arguments.
		    /// </summary>
		    class NodeCanvas_Tasks_Conditions_ListContainsElement_UnityEngine_Collision : NodeCanvas.Tasks.Conditions.ListContainsElement<UnityEngine.Collision>{}
		    class NodeCanvas_Tasks_Conditions_ListContainsElement_UnityEngine_Collision2D : NodeCanvas.Tasks.Conditions.ListContainsElement<UnityEngine.Collision2D>{}
		    class NodeCanvas_Tasks_Conditions_ListContainsElement_UnityEngine_RaycastHit : NodeCanvas.Tasks.Conditions.ListContainsElement<UnityEngine.RaycastHit>{}
		    class NodeCanvas_Tasks_Conditions_ListContainsElement_UnityEngine_RaycastHit2D : NodeCanvas.Tasks.Conditions.ListContainsElement<UnityEngine.RaycastHit2D>{}
		    class NodeCanvas_Tasks_Conditions_ListContainsElement_UnityEngine_Space : NodeCanvas.Tasks.Conditions.ListContainsElement<UnityEngine.Space>{}
		    class NodeCanvas_Tasks_Conditions_ListContainsElement_BehaviourPlannerType : NodeCanvas.Tasks.Conditions.ListContainsElement<BehaviourPlannerType>{}
		    /// <summary>
		    /// This LayerMask line closes the last group and the class. After it, each of the
		    /// twenty types has appeared once in every method and in every group.
		    /// </summary>
		    class NodeCanvas_Tasks_Conditions_ListContainsElement_UnityEngine_LayerMask : NodeCanvas.Tasks.Conditions.ListContainsElement<UnityEngine.LayerMask>{}
	}
}
