/*
 * Builds a FunctionViewModel from a compiler Function, given a callback that receives a
 * FunctionViewModel.
 */
using System;
using CyriRen.Atlas6.CommonClient.Compiler.Visitors;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FunctionEditor
{
    public delegate FunctionViewModel CreateFunctionDelegate(Function function, Action<FunctionViewModel> callback);
}
