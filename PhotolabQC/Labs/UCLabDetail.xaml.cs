/*
 * User control for a single lab that forwards its id, name and dirty state to the
 * UcLabDetailViewData instance declared in its resources.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace PhotoLabQc.Labs;

/// <summary>
/// Interaction logic for UCLabDetail.xaml
/// </summary>
public partial class UCLabDetail : UserControl
{
    /// <summary>
    /// Public so LabsViewData can subscribe to labSaved on each tab's view model.
    /// </summary>
    public readonly UcLabDetailViewData ucLabDetailViewData;
    public UCLabDetail()
    {
        InitializeComponent();
        ucLabDetailViewData = this.Resources["UcLabDetailViewData"] as UcLabDetailViewData;
    }

    public Guid GetId()
    {
       return ucLabDetailViewData.GetId();
    }

    public async Task SetIdAsync(Guid id)
    {
        await ucLabDetailViewData.SetId(id);
        
    }

    public string LabName => ucLabDetailViewData.LabName;

    public bool IsDirty => ucLabDetailViewData.IsDirty;
}
