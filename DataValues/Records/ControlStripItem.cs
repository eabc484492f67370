/*
 * Holds one control-strip entry; constructor arguments seed properties where Id and Index stay
 * fixed and the text fields remain settable.
 */
namespace DataValues.Records;

/// <summary>
/// Aim and reference get no PascalCase property, so they are reachable only through the lowercase
/// positional properties the record generates.
/// </summary>
public record ControlStripItem(Guid id, string manufacturer, string name, string npr, string description, int index, byte aim, byte reference, string instruction)
{
	public Guid Id { get; } = id;
		
	public int Index { get; } = index;

	public string Name { get; set; } = name;

	public string Manufacturer { get; set; } = manufacturer;

	public string NPR { get; set; } = npr;
	
	public string Description { get; set; } = description;

	public string Instruction { get; set; } = instruction;
};
