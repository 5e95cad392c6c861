/// <summary>
/// Holds a fixed roster of backer names as one public static string, with one name per line.
/// </summary>
public class BackersDatabase {
    /// <summary>
    /// The verbatim literal keeps the source file's own line breaks, so the separator may be \n or
    /// \r\n. There is no newline after the last name. The field is not readonly, so any code may
    /// replace it.
    /// </summary>
    public static string backers = @"Aldren Quisbury
Amelto Vrask
Avrin Dellomar
Baxley Orrund
Belvina Tarsk
Bristo Nuvane
Caldo Wemberly
Corrin Phaswell
Darvel Umbrick
Delmira Ostrane
Eddon Fralwick
Elvara Sundrow
Fenwick Olarro
Florinde Maskell
Garvish Tolloway
Gemma Quarrington
Hallow Brisket
Harvena Stoll
Ilbert Crannock
Isolde Parmewick
Jaskin Ferrowby
Jovette Lanbrook
Kelmar Drissold
Korvina Haltby
Lendrick Moorvale
Lissandra Qwell
Marrow Tindlesby
Mirella Oakhaven
Nobric Elswane
Novella Traskin
Orvin Pellastra
Osmira Vantrell
Pendry Gallowick
Phaedra Lunsk
Quillon Bradmere
Rasmund Tealbury
Rovena Castwhistle
Sellick Varnhold
Sivora Plenn
Tamsin Orricott
Torvald Hinchmere
Ulbric Fenstow
Vandra Mellowick
Wexley Crondall
Xandrel Pottiswell
Yarrow Delquist
Zephine Arbelow";
}
