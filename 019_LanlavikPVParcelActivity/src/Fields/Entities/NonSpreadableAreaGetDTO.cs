using System;

namespace Lanlavik.PV.ParcelActivity.Fields.Entities;

/// <summary>
/// Contient les informations d'une surface interdite d'épandage <br/>
/// Cette entité est utilisée unqiuement dans l'objet <see cref="FindWithCartographyGet.FieldResponse"/> pour les besoins du métier de  <i>Cartographie</i> <br/>
/// Rappel: une <b>surface interdite d'épandage</b> peut potentiellement être réutilisée dans plusieurs champs contrairement aux <see cref="Fields.Areas.Entities.NonSpreadableArea">zones</see>.
/// </summary>
public class NonSpreadableAreaGetDTO
{
    /// <summary>
    /// Représente la référence technique d'un objet Surface interdite d'épandage <br/>
    /// Permet d'identifier de manière unique un objet Surface interdite d'épandage dans le contexte FieldUsage
    /// </summary>
    /// <example>c084bbdf-33d8-4149-a370-f4dc350ffbb9</example>
    public Guid Id { get; set; }

    /// <summary>
    /// Désigne le nom d'une surface interdite d'épandage
    /// </summary>
    /// <example>Carré 1</example>
    public string Name { get; set; }

    /// <summary>
    /// Désigne la nature d'une surface interdite d'épandage, elle peut être de type :
    /// <list type="bullet">
    ///<listheader>
    ///Surface interdite d'épandage
    /// <term>Drapeau - 0 </term>
    /// <term>Bassin - 1 </term>
    /// <term>Coulée d'eau - 2 </term>
    /// <term>Oued - 3 </term>
    /// <term>Emplacement de raccord - 4 </term>
    /// <term>Ruisseau - 5 </term>
    /// <term>Rivière - 6 </term>
    /// <term>Ue - 7 </term>
    /// <term>ZNT/surface interdite d'épandage - 8 </term>
    /// <term>Cours d'eau - 9 </term>
    /// <term>Surface non épandable - 10 </term>
    /// <term>Habitation - 11 </term>
    /// <term>Voie ferrée - 12 </term>
    ///</listheader>
    ///</list>
    /// </summary>
    /// <list type="bullet">
    ///<listheader>
    ///<term>Exemple: </term>
    /// <term>0 - Drapeau</term>
    /// <term>1 - Bassin</term>
    /// <term>2 - Coulée d'eau</term>
    /// <term>3 - Oued</term>
    /// <term>4 - Emplacement de raccord</term>
    /// <term>5 - Ruisseau</term>
    /// <term>6 - Rivière</term>
    /// <term>7 - Ue</term>
    /// <term>8 - ZNT/surface interdite d'épandage</term>
    /// <term>9 - Cours d'eau</term>
    /// <term>10 - Surface non épandable</term>
    /// <term>11 - Habitation</term>
    /// <term>12 - Voie ferrée</term>
    ///</listheader>
    ///</list>
    public int ZNTKind { get; set; }

    /// <summary>
    /// Désigne la distance de la surface interdite d'épandage exprimée en mêtres
    /// </summary>
    /// <example>2</example>
    public int Distance { get; set; }

    /// <summary>
    /// Surface épandable associée à la surface interdite d'épandage en Hectares
    /// </summary>
    /// <example>2</example>
    public decimal SpreadingSurface { get; set; }
}
