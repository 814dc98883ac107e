/*
 * Wraps one EditorControllerData, set through the constructor, in a class marked Serializable.
 */
using CyriRen.Atlas6.Contracts;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.DataModels;
using System;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder
{
    [Serializable]
    public class CopyData
    {
        public EditorControllerData Data { get; set; }

        public CopyData(EditorControllerData data)
        {
            Data = data;
        }
    }
}
