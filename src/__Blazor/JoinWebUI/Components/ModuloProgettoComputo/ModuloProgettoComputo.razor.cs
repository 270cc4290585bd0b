/*
 * Helpers that each add one DataToMarkupComponent to a render tree, taking its item type TItem
 * from the data value passed in. Each opens the component at the given sequence number and passes
 * the data along with a formatting choice of the component's own nested FormattingTypes type. It
 * also gives the component a key so the renderer tracks the same instance across re-renders when
 * siblings move. The first six helpers also pass a label; the last six leave Label unset.
 */
namespace __Blazor.JoinWebUI.Components.ModuloProgettoComputo {
    #pragma warning disable 219
    internal static class TypeInference {
        /// <summary>
        /// TItem is fixed by __arg1, and __arg2 must then be the FormattingTypes nested in
        /// DataToMarkupComponent of that same TItem; a string value, for example, needs
        /// DataToMarkupComponent&lt;string&gt;.FormattingTypes.
        /// </summary>
        public static void CreateDataToMarkupComponent_0<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, TItem __arg1, int __seq2, global::JoinWebUI.Components.DataToMarkupComponent<TItem>.FormattingTypes __arg2, int __seq3, global::System.Object __arg3)
        {
            // Opens the frame at seq, and every later parameter and the key attach to this
            // component until CloseComponent.
            __builder.OpenComponent<global::JoinWebUI.Components.DataToMarkupComponent<TItem>>(seq);
            // nameof ties each parameter name to the component's property, so renaming the
            // property breaks the build instead of dropping the value.
            __builder.AddComponentParameter(__seq0, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.Label), __arg0);
            __builder.AddComponentParameter(__seq1, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.Data), __arg1);
            __builder.AddComponentParameter(__seq2, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.FormattingType), __arg2);
            // The key lets the diff keep this instance when siblings are reordered, and two
            // siblings with equal keys make the renderer throw.
            __builder.SetKey(__arg3);
            __builder.CloseComponent();
        }
        /// <summary>
        /// Writes the same frames as the first helper: component, label, data, formatting choice,
        /// then key.
        /// </summary>
        public static void CreateDataToMarkupComponent_1<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, TItem __arg1, int __seq2, global::JoinWebUI.Components.DataToMarkupComponent<TItem>.FormattingTypes __arg2, int __seq3, global::System.Object __arg3)
        {
            __builder.OpenComponent<global::JoinWebUI.Components.DataToMarkupComponent<TItem>>(seq);
            __builder.AddComponentParameter(__seq0, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.Label), __arg0);
            __builder.AddComponentParameter(__seq1, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.Data), __arg1);
            __builder.AddComponentParameter(__seq2, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.FormattingType), __arg2);
            __builder.SetKey(__arg3);
            // Closing here ends the component's frame; without it every later frame would nest
            // inside this component.
            __builder.CloseComponent();
        }
        /// <summary>
        /// Label is a plain string, so it passes through as given, and TItem inference does not
        /// depend on it.
        /// </summary>
        public static void CreateDataToMarkupComponent_2<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, TItem __arg1, int __seq2, global::JoinWebUI.Components.DataToMarkupComponent<TItem>.FormattingTypes __arg2, int __seq3, global::System.Object __arg3)
        {
            __builder.OpenComponent<global::JoinWebUI.Components.DataToMarkupComponent<TItem>>(seq);
            __builder.AddComponentParameter(__seq0, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.Label), __arg0);
            __builder.AddComponentParameter(__seq1, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.Data), __arg1);
            __builder.AddComponentParameter(__seq2, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.FormattingType), __arg2);
            // The key is an object, so a value-type key such as an int id is boxed before it
            // reaches the renderer.
            __builder.SetKey(__arg3);
            __builder.CloseComponent();
        }
        /// <summary>
        /// Sequence numbers come from the caller rather than being fixed here, so one helper can
        /// serve calls at different points of the page.
        /// </summary>
        public static void CreateDataToMarkupComponent_3<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, TItem __arg1, int __seq2, global::JoinWebUI.Components.DataToMarkupComponent<TItem>.FormattingTypes __arg2, int __seq3, global::System.Object __arg3)
        {
            __builder.OpenComponent<global::JoinWebUI.Components.DataToMarkupComponent<TItem>>(seq);
            __builder.AddComponentParameter(__seq0, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.Label), __arg0);
            __builder.AddComponentParameter(__seq1, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.Data), __arg1);
            __builder.AddComponentParameter(__seq2, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.FormattingType), __arg2);
            // Setting the key after the parameters still applies it to this open component, since
            // the key belongs to the current frame.
            __builder.SetKey(__arg3);
            __builder.CloseComponent();
        }
        /// <summary>
        /// A change of TItem between renders at the same seq is a different component type, so the
        /// renderer disposes the old instance and builds a new one.
        /// </summary>
        public static void CreateDataToMarkupComponent_4<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, TItem __arg1, int __seq2, global::JoinWebUI.Components.DataToMarkupComponent<TItem>.FormattingTypes __arg2, int __seq3, global::System.Object __arg3)
        {
            __builder.OpenComponent<global::JoinWebUI.Components.DataToMarkupComponent<TItem>>(seq);
            __builder.AddComponentParameter(__seq0, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.Label), __arg0);
            __builder.AddComponentParameter(__seq1, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.Data), __arg1);
            __builder.AddComponentParameter(__seq2, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.FormattingType), __arg2);
            __builder.SetKey(__arg3);
            __builder.CloseComponent();
        }
        /// <summary>
        /// Last of the labelled helpers; its frames match those of helpers 0 to 4.
        /// </summary>
        public static void CreateDataToMarkupComponent_5<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, TItem __arg1, int __seq2, global::JoinWebUI.Components.DataToMarkupComponent<TItem>.FormattingTypes __arg2, int __seq3, global::System.Object __arg3)
        {
            __builder.OpenComponent<global::JoinWebUI.Components.DataToMarkupComponent<TItem>>(seq);
            __builder.AddComponentParameter(__seq0, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.Label), __arg0);
            __builder.AddComponentParameter(__seq1, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.Data), __arg1);
            __builder.AddComponentParameter(__seq2, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.FormattingType), __arg2);
            __builder.SetKey(__arg3);
            __builder.CloseComponent();
        }
        /// <summary>
        /// From here on no label is passed, only data, formatting choice and key, with Label left
        /// at whatever value the component holds by default.
        /// </summary>
        public static void CreateDataToMarkupComponent_6<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, TItem __arg0, int __seq1, global::JoinWebUI.Components.DataToMarkupComponent<TItem>.FormattingTypes __arg1, int __seq2, global::System.Object __arg2)
        {
            __builder.OpenComponent<global::JoinWebUI.Components.DataToMarkupComponent<TItem>>(seq);
            __builder.AddComponentParameter(__seq0, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.Data), __arg0);
            __builder.AddComponentParameter(__seq1, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.FormattingType), __arg1);
            // Here the key is __arg2, the last value, because the missing label slot shifts the
            // arguments down by one.
            __builder.SetKey(__arg2);
            __builder.CloseComponent();
        }
        /// <summary>
        /// TItem now comes from __arg0, the data value, since it is the first argument.
        /// </summary>
        public static void CreateDataToMarkupComponent_7<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, TItem __arg0, int __seq1, global::JoinWebUI.Components.DataToMarkupComponent<TItem>.FormattingTypes __arg1, int __seq2, global::System.Object __arg2)
        {
            __builder.OpenComponent<global::JoinWebUI.Components.DataToMarkupComponent<TItem>>(seq);
            __builder.AddComponentParameter(__seq0, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.Data), __arg0);
            __builder.AddComponentParameter(__seq1, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.FormattingType), __arg1);
            __builder.SetKey(__arg2);
            __builder.CloseComponent();
        }
        /// <summary>
        /// Same unlabelled shape as the helper above, and FormattingTypes must still belong to the
        /// same TItem as the data.
        /// </summary>
        public static void CreateDataToMarkupComponent_8<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, TItem __arg0, int __seq1, global::JoinWebUI.Components.DataToMarkupComponent<TItem>.FormattingTypes __arg1, int __seq2, global::System.Object __arg2)
        {
            __builder.OpenComponent<global::JoinWebUI.Components.DataToMarkupComponent<TItem>>(seq);
            __builder.AddComponentParameter(__seq0, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.Data), __arg0);
            __builder.AddComponentParameter(__seq1, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.FormattingType), __arg1);
            __builder.SetKey(__arg2);
            __builder.CloseComponent();
        }
        /// <summary>
        /// Unlabelled helper: the caller's seq opens the component, and the key again travels as an
        /// untyped object.
        /// </summary>
        public static void CreateDataToMarkupComponent_9<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, TItem __arg0, int __seq1, global::JoinWebUI.Components.DataToMarkupComponent<TItem>.FormattingTypes __arg1, int __seq2, global::System.Object __arg2)
        {
            __builder.OpenComponent<global::JoinWebUI.Components.DataToMarkupComponent<TItem>>(seq);
            __builder.AddComponentParameter(__seq0, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.Data), __arg0);
            __builder.AddComponentParameter(__seq1, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.FormattingType), __arg1);
            __builder.SetKey(__arg2);
            __builder.CloseComponent();
        }
        /// <summary>
        /// Keys only need to be unique among siblings under the same parent, so two helpers may
        /// reuse one key value in different parents.
        /// </summary>
        public static void CreateDataToMarkupComponent_10<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, TItem __arg0, int __seq1, global::JoinWebUI.Components.DataToMarkupComponent<TItem>.FormattingTypes __arg1, int __seq2, global::System.Object __arg2)
        {
            __builder.OpenComponent<global::JoinWebUI.Components.DataToMarkupComponent<TItem>>(seq);
            __builder.AddComponentParameter(__seq0, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.Data), __arg0);
            __builder.AddComponentParameter(__seq1, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.FormattingType), __arg1);
            __builder.SetKey(__arg2);
            __builder.CloseComponent();
        }
        /// <summary>
        /// Final unlabelled helper, with the same frames as helpers 6 to 10: component, data,
        /// formatting choice, key, close.
        /// </summary>
        public static void CreateDataToMarkupComponent_11<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, TItem __arg0, int __seq1, global::JoinWebUI.Components.DataToMarkupComponent<TItem>.FormattingTypes __arg1, int __seq2, global::System.Object __arg2)
        {
            __builder.OpenComponent<global::JoinWebUI.Components.DataToMarkupComponent<TItem>>(seq);
            __builder.AddComponentParameter(__seq0, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.Data), __arg0);
            __builder.AddComponentParameter(__seq1, nameof(global::JoinWebUI.Components.DataToMarkupComponent<TItem>.FormattingType), __arg1);
            __builder.SetKey(__arg2);
            // Each helper ends by closing its component, so calls can follow one another at the
            // same level of the tree.
            __builder.CloseComponent();
        }
    }
}
#pragma warning restore 219
