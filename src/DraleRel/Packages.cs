namespace DraleRel;

/// <summary>
/// Licence package held by the customer, controlling which screens and modules are available.
/// </summary>
public enum Packages
{
    /// <summary>
    /// Intet valgt enda
    /// </summary>
    None = 0,
    /// <summary>
    /// Eldre avtale med Kasseapparat med kun edb program
    /// </summary>
    Standard = 1,
    /// <summary>
    /// Nyere avtale med Kasseapparat og mer funksjonalitet. t.ex tilgang til SMS moduelen
    /// </summary>
    Full = 2,
    /// <summary>
    /// Dette er grunnlag avtalen med Kitchen Screen, Waiter Screen og Customer Display
    /// </summary>
    Demo = 3,
    /// <summary>
    /// Kitchen og Waiter skjerm med muligheten til å overstyre Kitchen Screen med Customer Display
    /// </summary>
    KitchenAndWaiter = 4,
    /// <summary>
    /// Kitchen og Customer Display skjerm
    /// </summary>
    KitchenAndCustomer = 5,
    /// <summary>
    /// Kitchem Screen
    /// </summary>
    KitchenOnly = 6,
    /// <summary>
    /// Customer Display
    /// </summary>
    CustomerOnly = 7
}
