using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib
{
  public class IParsedImageAsset : IAsset
  {
    
    // parsed image asset
    public IParsedImageAsset( string file ) : base( file ) { }
    public IParsedImageAsset() : base() {}

    // we load the image
    public bool InContentDirectory{ get{ return true; } }
    public string FileExtension { get { return "xnb"; } }

    /// <summary>
    /// The parse is queued as its own ActionAsset instead of running here. CompleteLoad is called
    /// only after _Parse has returned.
    /// </summary>
    public override bool _Load( OLoad load )
    {

      // load up the image
      var i = load.Texture( Path.Replace( ".xnb", "" ) );

      // queue up the parse as a queued action
      load.Queue( new ActionAsset( () => { DoParse(i); }) );

      // done once the parse has run
      return false;
    }

    private void DoParse( Texture2D tex ) {
      var i = _IImageAsset.MakeTextureColorMatrix( tex );
      _Parse( i, tex.Width, tex.Height );

      // Completion is signalled only once the subclass has finished parsing the pixels.
      CompleteLoad();
    }

    // called when the image has been loaded; subclasses override this to parse it
    protected virtual void _Parse( Color[,] clrs, int w, int h ) { }

  }

  public class ScaledImageAsset : IAsset {
    
    // store the scaled images
    private LookbackList<float, ImageAsset> _scaled = new LookbackList<float, ImageAsset>(null);

    public ScaledImageAsset( string foldername ) : base( foldername ) { }

    /// <summary>
    /// Each file found gives a scale (Item1) and a file name (Item3). The file at scale 1 becomes
    /// the default. Without it, an error is raised.
    /// </summary>
    public override bool _Load( OLoad load ) {

      // make an enumerated asset bundle
      var assets = new IAssetBundle();

      // enumerate the different images available
      foreach( var data in fileUtils.ScaledFiles( load.con.RootDirectory + "/" + Path, "xnb") ) {
        // compute the pathname, register the asset
        var impath = this.Path + "/" + data.Item3;
        var ia = new ImageAsset( impath);

        // add it to our lookback list
        _scaled.Add( data.Item1, ia );

        // if this is the default scale
        if( data.Item1 == 1 ) { _scaled.Default = ia; }

        // and queue it for load
        load.Queue( ia );


        // register it
        assets.Register( ia ); 
      }

      // make sure we got a default 1.0 scale image
      if( _scaled.Default == null ) {
        Core.RaiseError( new Exception( "could not find default image for " + Path ) );
      }


      // if all these were loaded, we're finished
      if( assets.CheckIsLoaded() ) { return true; }

      // else set up 
      assets.evLoaded += ( IAssetBundle b ) => {
        // complete the load
        CompleteLoad();
      };


      // and queue them all up
      return false;
    }

    // we have an image type so...
    public ImageAsset GetForScreen() { return _scaled.Lookback(GScreen.Scale); }

    // and have some implicit properties
    public static implicit operator ImageAsset( ScaledImageAsset asset ) { return asset.GetForScreen(); }
    public static implicit operator Texture2D( ScaledImageAsset asset ) { return asset.GetForScreen(); }


    // we can also get other scales
    public ImageAsset GetForScale( float scale ) { return _scaled.Lookback(scale); }

    // and we can also just get the right scaling for a particular destination aspect
    public ImageAsset GetForTargetWidth( int width ) { var scale = 1.0f * width / _scaled.Default.Width; return GetForScale(scale); }
    public ImageAsset GetForTargetHeight( int height ) { var scale = 1.0f * height / _scaled.Default.Height; return GetForScale(scale); }

  }

  // a class that stuffs multiple asset descriptors into one object
  public class IAssetBundle {

    // the OnLoad event
    public delegate void BundleHandler( IAssetBundle asset );
    public event BundleHandler evLoaded;

    /// <summary>
    /// This is the count of assets, bundles or work items still pending. evLoaded fires each time
    /// it drops to zero.
    /// </summary>
    private int _outstandingAssets = 0;
    private int _maxAssets = 0;

    /// <summary>
    /// An empty bundle counts as loaded.
    /// </summary>
    public bool CheckIsLoaded() { return _outstandingAssets == 0; }

    public string DataFolder = "";
    public string ImageFolder = "";
    public string SoundFolder = "";
    
    public IAssetBundle() { }
    public IAssetBundle( params IAsset[] assets ) { Register(assets); }

    public static Dictionary<Type, IAssetBundle> _bundles = new Dictionary<Type, IAssetBundle>();
    internal static IAssetBundle GetBundle( Type host ) { if (_bundles.ContainsKey(host)) {return _bundles[host]; } return null; }
    internal static bool IsBundleRegistered( Type host ) { return _bundles.ContainsKey(host); }
    /// <summary>
    /// Dictionary.Add throws on a second bundle for the same type, so check IsBundleRegistered
    /// first.
    /// </summary>
    internal static void RegisterBundle( Type host, IAssetBundle bundle ) { _bundles.Add( host, bundle ); }

    // we're going to wait for all these assets to load
    public void Register( params IAsset[] assets ) {
      foreach( var a in assets ) {
        // Already loaded assets are skipped, because their load event would never come to bring
        // the count back down.
        if( !a.IsLoaded ) {
          Increment();
          a.evAssetLoaded += ( IAsset loaded ) => { Decrement(); };
        }
      }
    }

    public void Register( IAssetBundle bundle ) {
      if( !bundle.CheckIsLoaded() ) {
        Increment();
        bundle.evLoaded += (IAssetBundle a) => { Decrement(); };
      }
    }

    // for additional work to register, pass in an async action
    public void RegisterAsyncWork( Task t ) {
      Increment();
      util.Defer( async () => {
        await t;
        // when its done, we decrement
        Decrement();
      });

    }

    /// <summary>
    /// The returned action must be called exactly once, when the extra work is done.
    /// </summary>
    public Action RegisterAdditionalWork() {
      Increment();

      return () => { Decrement(); };
    }

    private void Increment() {
      this._outstandingAssets = this._outstandingAssets + 1;
      this._maxAssets += 1;
    }

    private void Decrement() {
      this._outstandingAssets = this._outstandingAssets - 1;
      if( _outstandingAssets == 0 ) { this.evLoaded?.Invoke( this ); }
    }

    public async Task AsyncLoad() {

      // With nothing outstanding, evLoaded would never fire, so it returns at once.
      if( CheckIsLoaded() ) { return; }

      var tcs = new TaskCompletionSource<bool>();
      var t = tcs.Task;

      this.evLoaded += ( IAssetBundle a ) => {
        // TrySetResult tolerates evLoaded firing again if more work is registered later.
        tcs.TrySetResult( true );
      };


      await t;
    }
  }


  public class ParallelActionAsset : IAsset
  {


    // fake asset 
    public ParallelActionAsset( Action act ) : base() { _act = act; }
    public ParallelActionAsset( Action act, Action cleanup ) : this(act) { _cleanup = cleanup; }

    /// <summary>
    /// The action runs synchronously before the base load.
    /// </summary>
    public override bool _Load( OLoad load ) {
      _act(); 
      return base._Load( load ); 
    } 
    public override bool _Unload( OLoad load ) { 
      _cleanup?.Invoke(); 
      return base._Unload( load ); 
    } 

    /// <summary>
    /// This lets the loader run it alongside other assets, so the action must tolerate that.
    /// ActionAsset does not opt in.
    /// </summary>
    public override bool SafeForParallel { get { return true; } }


    private System.Action _act;
    private System.Action _cleanup;
  }

  public class ActionAsset : IAsset
  {


    // fake asset 
    public ActionAsset( Action act ) : base() { _act = act; }
    public ActionAsset( Action act, Action cleanup ) : this(act) { _cleanup = cleanup; }

    public override bool _Load( OLoad load ) { 
      _act(); 
      return base._Load( load ); 
    } 
    public override bool _Unload( OLoad load ) { 
      _cleanup?.Invoke(); 
      return base._Unload( load ); 
    } 

    private System.Action _act;
    private System.Action _cleanup;
  }


}
