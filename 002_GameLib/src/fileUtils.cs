using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace GameLib
{
  public static class fileUtils
  {

    /// <summary>
    /// A scaled asset is a content folder whose files are named by their scale: 1.xnb, 1.5.xnb,
    /// 2.xnb. Gives (scale, full path, file name without extension) for each file with the
    /// extension, by rising scale. A relative folder is taken from the program's folder, as
    /// content is.
    /// </summary>
    public static IEnumerable<Tuple<float, string, string>> ScaledFiles( string folder, string extension ) {
      var dir = System.IO.Path.Combine( AppContext.BaseDirectory, folder );
      return Directory.GetFiles( dir, "*." + extension )
        .Select( f => {
          var name = System.IO.Path.GetFileNameWithoutExtension( f );
          return Tuple.Create( float.Parse( name, CultureInfo.InvariantCulture ), f, name );
        } )
        .OrderBy( t => t.Item1 )
        .ToList();
    }

  }
}
