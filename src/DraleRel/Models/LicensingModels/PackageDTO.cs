namespace DraleRel.Models.LicensingModels;

/// <summary>
/// Strings start empty and the numeric fields start at 0 until they are set.
/// </summary>
public class PackageDTO
{
    public string LicenseNo { get; set; } = string.Empty;
    public string ProductKey { get; set; } = string.Empty;
    public int DepartmentNo { get; set; }
    public int PackageId { get; set; }
}

public class LicenseServiceDTO
{
    public string LicenseNo { get; set; } = string.Empty;
    public int DepartmentNo { get; set; }
    public int PackageID { get; set; }
    public Packages PackageType { get; set; }
    public int UserCount { get; set; }
}
