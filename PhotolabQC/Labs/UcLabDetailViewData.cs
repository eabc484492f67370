/*
 * Edits one lab. SetId loads the stored record and copies its fields into the form, and IsDirty
 * compares the form against that record. SaveAsync writes through IData, replaces the record on
 * success and raises labSaved either way.
 */
using CommonValues;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DataValues.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace PhotoLabQc.Labs;

/// <summary>
/// The form of one lab: its fields, loaded by id and saved through IData.
/// </summary>
public partial class UcLabDetailViewData : ObservableObject
{
    private Guid _id;

    public event LabSaved? labSaved;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDirty))]
    private string _labName = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDirty))]
    private string _contact = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDirty))]
    private string _email = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDirty))]
    private string _address = string.Empty;

    private LabData _saved = new();

    /// <summary>
    /// Null stored fields count as empty, so the empty form of a new lab is not dirty.
    /// </summary>
    public bool IsDirty => LabName != (_saved.Name ?? string.Empty) || Contact != (_saved.Contact ?? string.Empty)
                           || Email != (_saved.Email ?? string.Empty) || Address != (_saved.Address ?? string.Empty);

    public Guid GetId() => _id;

    /// <summary>
    /// Loads the lab with this id; an id not stored yet gives an empty form for a new lab.
    /// </summary>
    public async Task SetId(Guid id)
    {
        _id = id;
        // Loaded before the fields are set; each field set raises IsDirty, which settles only once
        // all four match.
        _saved = await ServiceHelper.Services.GetRequiredService<IData>().GetLabAsync(id);
        LabName = _saved.Name ?? string.Empty;
        Contact = _saved.Contact ?? string.Empty;
        Email = _saved.Email ?? string.Empty;
        Address = _saved.Address ?? string.Empty;
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        var data = ServiceHelper.Services.GetRequiredService<IData>();
        // LabName is passed twice and the site comes from settings; a non-null answer counts as
        // saved.
        var saved = await data.AddUpdateLabdetailsAsync(_id, Properties.Settings.Default.SiteId, LabName, LabName, Contact, Email, Address) != null;
        if (saved)
        {
            // Rebuilt from the form, so IsDirty turns false at once.
            _saved = new LabData { Name = LabName, Contact = Contact, Email = Email, Address = Address };
            OnPropertyChanged(nameof(IsDirty));
        }
        // Raised on failure as well, with saved false.
        labSaved?.Invoke(this, saved, LabName);
    }
}
