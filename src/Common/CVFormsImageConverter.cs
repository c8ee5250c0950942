/*
 * Rotates System.Drawing bitmaps in three ways: by quarter turns through RotateFlip, by an
 * arbitrary angle about the top-left origin onto a canvas of the same size, or by an arbitrary
 * angle about the image center onto a canvas enlarged to fit. The centered rotation also returns
 * the center and translation it used in a RotationInfo, so callers can map points between the
 * source image and the rotated one.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using OpenCvSharp.Extensions;

namespace OBSCURAS.Common
{
  public class FormImageConverter
  {

    public static Bitmap RotateFlipBitMap(Bitmap bitMap, int angle)
    {
      // Angle 0 returns the same instance and not a copy, so callers must not dispose it
      // separately from the source.
      if (angle == 0)
      {
        return bitMap;
      }

      RotateFlipType rotateType = RotateFlipType.Rotate90FlipNone;
      // Angle 90 maps to Rotate270 and angle 270 maps to Rotate90; any angle other than 0, 90, 180
      // or 270 keeps the Rotate90 default.
      if (angle == 90)
      {
        rotateType = RotateFlipType.Rotate270FlipNone;
      }
      else if (angle == 180)
      {
        rotateType = RotateFlipType.Rotate180FlipNone;
      }
      else if (angle == 270)
      {
        rotateType = RotateFlipType.Rotate90FlipNone;
      }

      // RotateFlip changes an image in place, so the work is done on a clone and the source is
      // left unchanged.
      Bitmap clone = (Bitmap)bitMap.Clone();
      clone.RotateFlip(rotateType);

      return clone;
    }

    public static Bitmap RotateBitmap(Bitmap bitmap, float angle)
    {
      /**
       * 回転を指示するクラスを作成し、回転時の角度を指定
       */
      Matrix rot = new Matrix();
      // The rotation is about the origin and the output keeps the source size, so content rotated
      // outside that area is cut off.
      rot.Rotate(angle, MatrixOrder.Append);

      /**
       * 回転後のイメージを格納するイメージクラスを生成
       */
      Bitmap newImg = new Bitmap(bitmap.Width, bitmap.Height);

      /**
       *  グラフィックオブジェクトに回転後のイメージを格納
       */
      Graphics g = Graphics.FromImage(newImg);

      g.InterpolationMode = InterpolationMode.NearestNeighbor;


      // The half-pixel offset lines pixel centers up with integer coordinates under
      // nearest-neighbour sampling.
      RectangleF rect = new RectangleF(-0.5f, -0.5f,
        bitmap.Width, bitmap.Height);

      // DrawImage reads these three points as the destination upper-left, upper-right and
      // lower-left corners.
      PointF[] points =
      {
              new PointF(rect.Left,  rect.Top),
              new PointF(rect.Right, rect.Top),
              new PointF(rect.Left,  rect.Bottom)
            };

      rot.TransformPoints(points);

      /**
       *  指示に従い、回転したビットマップをイメージクラスに格納
       */
      g.DrawImage(bitmap, points, rect, GraphicsUnit.Pixel);
      g.Dispose();

      return newImg;
    }

    /**
     * 内部で大小調整。
     */
    public static RotationInfo RotateBitmapFromCenter(Bitmap bitmap, float angle)
    {

      // 元の画像サイズ
      int originalWidth = bitmap.Width;
      int originalHeight = bitmap.Height;

      // 回転を指示するクラスを作成し、中心に回転を指示する
      Matrix rot = new Matrix();
      // Integer division puts the center of a 101-pixel-wide image at x = 50.
      rot.RotateAt(angle, new PointF(originalWidth / 2, originalHeight / 2), MatrixOrder.Append);

      // 回転後の画像サイズを計算
      double theta = angle / 180d * Math.PI;
      // Bounding box of the rotated image; for 100x50 at 90 degrees, width = round(50·1 + 100·0) =
      // 50 and height = round(50·0 + 100·1) = 100.
      int resizeWidth = (int)Math.Round(originalHeight * Math.Abs(Math.Sin(theta)) + originalWidth * Math.Abs(Math.Cos(theta)));
      int resizeHeight = (int)Math.Round(originalHeight * Math.Abs(Math.Cos(theta)) + originalWidth * Math.Abs(Math.Sin(theta)));

      // 平行移動を指示
      int translateX = resizeWidth / 2 - originalWidth / 2;
      int translateY = resizeHeight / 2 - originalHeight / 2;
      rot.Translate(translateX, translateY, MatrixOrder.Append);

      // rot画像を格納するイメージを作成
      Bitmap img = new Bitmap(resizeWidth, resizeHeight);

      // rot画像
      using (Graphics g = Graphics.FromImage(img))
      {

        g.InterpolationMode = InterpolationMode.NearestNeighbor;

        // 元の画像の外枠
        RectangleF bitmapRect = new RectangleF(-0.5f, -0.5f, bitmap.Width, bitmap.Height);

        PointF[] points = new PointF[]
        {
          new PointF(bitmapRect.Left, bitmapRect.Top),
          new PointF(bitmapRect.Right, bitmapRect.Top),
          new PointF(bitmapRect.Left, bitmapRect.Bottom),
        };
        rot.TransformPoints(points);

        // rot画像をimgに格納
        g.DrawImage(bitmap, points, bitmapRect, GraphicsUnit.Pixel);

        // CenterPoint is the center in source coordinates before the translation is applied.
        return new RotationInfo
        {
          CenterPoint = new OpenCvSharp.Point(originalWidth / 2, originalHeight / 2),
          TranslateX = translateX,
          TranslateY = translateY,
          Image = img,
        };
      }
    }
  }

  public class RotationInfo
  {
    public OpenCvSharp.Point CenterPoint { get; set; }
    public double TranslateX { get; set; }
    public double TranslateY { get; set; }
    public Bitmap Image { get; set; }
  }
}
