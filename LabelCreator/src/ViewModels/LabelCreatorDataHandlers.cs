/*
 * Callbacks that pass LabelCreatorData to get or set it, and one that passes an updated list of
 * label strings.
 */
using LabelCreator.Data;
using System.Collections.Generic;

namespace LabelCreator.ViewModels
{
    public delegate void GetLabelCreatorDataHandler(object sender, LabelCreatorData data);
    public delegate void SetLabelCreatorDataHandler(object sender, LabelCreatorData data);
    public delegate void LabelsListUpdatedHandler(object sender, IList<string> labelList);
}
