// Stand-in for SignaturePad.Forms: the pad keeps the strokes drawn (the phone's "sign" command) and renders them to an image with SkiaSharp.
using SkiaSharp;
using Telefone;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat { Png, Jpeg }

    public class SignaturePadView : View, IDescricaoTela, IAssinaturaTela
    {
        readonly List<SKPoint[]> tracos = new List<SKPoint[]>();

        public bool IsBlank => tracos.Count == 0;

        public void Clear() => tracos.Clear();

        // A finger stroke across the pad: a wave, shifted for each new stroke.
        public void Assinar()
        {
            if (!IsEnabled) return;
            int n = tracos.Count;
            tracos.Add(Enumerable.Range(0, 27).Select(i => new SKPoint(20 + i * 10, 50 + n * 5 + 30 * MathF.Sin(i * 0.7f + n))).ToArray());
        }

        // Null when nothing was drawn, as the real pad answers.
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat imageFormat)
        {
            if (IsBlank) return Task.FromResult<Stream>(null);
            var pontos = tracos.SelectMany(t => t).ToArray();
            float x = pontos.Min(p => p.X) - 5, y = pontos.Min(p => p.Y) - 5;
            var info = new SKImageInfo((int)(pontos.Max(p => p.X) - x + 6), (int)(pontos.Max(p => p.Y) - y + 6));
            using var superficie = SKSurface.Create(info);
            var tela = superficie.Canvas;
            tela.Clear(imageFormat == SignatureImageFormat.Png ? SKColors.Transparent : SKColors.White);
            using var tinta = new SKPaint { Color = SKColors.Black, StrokeWidth = 2, IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round };
            foreach (var traco in tracos)
                tela.DrawPoints(SKPointMode.Polygon, traco.Select(p => new SKPoint(p.X - x, p.Y - y)).ToArray(), tinta);
            using var imagem = superficie.Snapshot();
            using var dados = imagem.Encode(imageFormat == SignatureImageFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 100);
            return Task.FromResult<Stream>(new MemoryStream(dados.ToArray()));
        }

        public string DescricaoTela() => "assinatura: " + (IsBlank ? "vazia" : "assinada");
    }
}
