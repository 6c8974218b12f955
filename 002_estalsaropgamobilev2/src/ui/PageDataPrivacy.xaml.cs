/*
 * Shows a fixed, Spanish-language consent notice and privacy policy for personal data on a single
 * Xamarin.Forms content page. The page's layout comes from its XAML part, which the
 * XamlCompilation attribute has compiled at build time rather than parsed at run time. The only
 * code is the constructor, which builds that layout first and then fills the lbLOPD element with
 * the policy text. The page holds no other state and takes no input, so every instance shows
 * exactly the same text. The text is a C# literal, so changing the wording means rebuilding the
 * app.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageDataPrivacy : ContentPage
    {

        /// <summary>
        /// Takes no arguments, so whatever pushes or shows this page needs nothing from the caller.
        /// The two steps must stay in this order. The generated part of the partial class creates
        /// the named elements, and the text can only be assigned once that has been done. Each new
        /// instance repeats both steps, which means the notice is rebuilt from the same literal
        /// every time the page is opened.
        /// </summary>
        public PageDataPrivacy()
        {
            // Builds the visual tree from the compiled XAML and assigns the named element fields
            // such as lbLOPD. Before this call those fields are still null. Moving the Text
            // assignment above this line would throw a NullReferenceException when the page is
            // constructed.
            InitializeComponent();
            // A verbatim string (@"...") is used so that the line breaks typed in the source
            // become line breaks in the label. Each empty line between paragraphs therefore shows
            // as a blank gap between them on screen. Because the literal keeps every character
            // exactly as written, the lines start at column zero. Indenting them to match the code
            // would add leading spaces to every displayed line. The embedded newlines are whatever
            // line endings the source file uses. A double quote inside the text would have to be
            // written twice, but the text only uses single quotes. The text ends with a trailing
            // newline, which leaves a small gap after the last line.
            lbLOPD.Text =
@"CONSENTIMIENTO EXPRESO PARA EL TRATAMIENTO DE DATOS DE CARÁCTER PERSONAL

De conformidad con lo establecido en el REGLAMENTO (UE) 2016/679 de protección de datos de carácter personal, le informamos que los datos que usted nos facilite serán incorporados al sistema de tratamiento titularidad de TALSARO, SL, Bajo la marca comercial

BELLATIX-Mobile  recopila, almacena y utiliza la siguiente información en el momento de su registro como usuario de la aplicación: su nombre, apellidos, foto del perfil, número y  modelo de teléfono y email de usuario. Todos los Servicios de TALSARO se rigen por esta Política de Privacidad y por el uso o acceso a un Servicio Usted da su consentimiento para el procesamiento y uso de sus datos. No instale ni utilice los Servicios si no está de acuerdo con esta Política de privacidad. TALSARO se reserva el derecho de modificar esta Política de Privacidad. Su uso continuado de los Servicios significará su aceptación de los cambios a esta Política de Privacidad.

1. Cómo recopilamos sus datos

Las situaciones probables en las que los datos personales están disponibles para TALSARO incluyen, entre otros, los siguientes: (i)

mediante el uso de las aplicaciones móviles de TALSARO, comprar un producto o servicios a través de las tiendas en línea de TALSARO o dentro de la aplicación (o 'compra inapp'); (vi) utilizando 'avisar a un amigo', 'enviar un correo electrónico 'u otras características similares; (vii) solicitar asistencia técnica; y (viii) de otro modo a través del uso de los Servicios de TALSARO donde se requieren datos personales para su uso y / o participación. TALSARO puede complementar sus datos con datos recibidos de terceros en relación con encuestas o servicios demográficos, publicitarios, de mercado y otros análisis.

2.Divulgación y transferencia de datos personales.

Los datos personales pueden ser divulgados a terceros, incluidos terceros ubicados fuera de la Unión Europea o del Espacio Económico Europeo, de conformidad con la legislación aplicable y esta Política de privacidad. TALSARO puede utilizar a terceros para recopilar y procesar datos personales en nombre de TALSARO y de acuerdo con las instrucciones de TALSARO.TALSARO no se responsabiliza por los actos y omisiones de estos terceros, a excepción de lo dispuesto por la ley obligatoria.

3.Retención y corrección de datos

TALSARO retiene los datos recopilados durante el período necesario para cumplir con los propósitos descritos en esta Política de privacidad, a menos que la ley exija o permita un período de retención más prolongado.A partir de entonces, TALSARO borra todos los datos mencionados en su poder dentro de un plazo razonable.TALSARO no verifica la exactitud de los datos personales.Tenga en cuenta que algunos datos pueden ser retenidos si es necesario para resolver disputas, hacer cumplir los acuerdos de usuario de TALSARO y cumplir con los requisitos técnicos y legales y las limitaciones relacionadas con la seguridad, integridad y operación de los Servicios.

4.Términos y condiciones de terceros

Tenga en cuenta que su acceso y uso de los Servicios pueden estar sujetos a ciertos términos y condiciones de terceros y TALSARO no es responsable por el uso de sus datos personales por parte de terceros.

TALSARO puede divulgar sus datos personales a terceros en relación con una fusión corporativa, consolidación, reestructuración, la venta de prácticamente todas las acciones y / o activos de TALSARO u otros cambios corporativos, incluidos, entre otros, el proceso de diligencia debida. siempre que, sin embargo, esta Política de Privacidad continúe regiendo dichos datos personales.

5.Salvaguardias

TALSARO sigue los estándares de la industria generalmente aceptados y mantiene garantías razonables para intentar garantizar la seguridad, integridad y privacidad de la información en posesión de TALSARO.

6.Otros

Cualquier información que divulgue en cualquiera de estos foros, blogs, chats o similares se convertirá en información pública, y no hay expectativa de privacidad o confidencialidad con respecto a esa información.

TALSARO puede almacenar y / o transferir sus datos personales a sus afiliados y socios dentro y fuera de la UE / EEE.

Estados miembros y los Estados Unidos de conformidad con la legislación obligatoria y esta Política de privacidad.

7.Nota especial sobre la privacidad de los niños.

TALSARO no recopila a sabiendas información personal de niños menores de 13 años.Si TALSARO se entera de que TALSARO ha recopilado datos personales de niños menores de 13 años sin darse cuenta, TALSARO tomará las medidas razonables para eliminar rápidamente dichos datos personales de los registros de TALSARO.

TALSARO entiende la necesidad de proporcionar protecciones de privacidad adicionales a los usuarios que son niños. Con ese fin, las funciones y servicios como los complementos de redes sociales, la publicidad dirigida por comportamiento y la recopilación de datos con el fin de crear perfiles de usuario no están disponibles para los usuarios menores de 13 años.TALSARO tampoco permite que nuestros socios externos que participan en tales prácticas para acceder a datos de identificación personal de usuarios menores de 13 años.

TALSARO y sus socios sí recopilan datos no identificables personalmente de niños. Esto incluye, por ejemplo, la recopilación de datos de geolocalización basados ​​en IP para garantizar que el producto, el servicio o las características servidas cumplan con las leyes aplicables de esa nación.

TALSARO y sus colaboradores también recopilan datos para evaluar información general sobre el uso de los productos, como la cantidad de visitantes a nuestros sitios y servicios y qué secciones de un sitio o servicio son populares. TALSARO también utiliza estos datos para proporcionar publicidad relevante a los usuarios según el contexto, para evitar que los usuarios vean el mismo anuncio repetidamente y para permitir que los usuarios personalicen su experiencia en el sitio o servicio(por ejemplo, para guardar una puntuación alta en un juego). TALSARO y sus colaboradores también pueden usar cookies, píxeles, identificadores de base rígida, identificadores de Systembased e identificadores de software para administrar y medir el rendimiento de la publicidad.

Tenga en cuenta que los colaboradores de TALSARO pueden tener sus propias políticas relacionadas con las tecnologías de seguimiento para fines de análisis y servicios de publicidad.Aunque TALSARO requiere que las empresas cumplan con la política de privacidad de TALSARO antes de familiarizarse con las políticas y prácticas de esas partes.

8.Más información

Esta Política de privacidad se rige por la legislación española, excluyendo sus disposiciones legales de elección.

TALSARO realiza esfuerzos de buena fe para permitirle revisar, actualizar o corregir sus datos personales en posesión de TALSARO.

TALSARO necesitará suficiente información de usted para establecer su identidad y verificar su solicitud de acceso, y también para ayudarnos a manejar su solicitud.

De acuerdo con esta política de privacidad si tiene preguntas e información sobre la Política de privacidad y los derechos de los interesados, póngase en contacto con nosotros en http://www.talsaro.example/ o, alternativamente, en TALSARO, SL, Calle Ejemplo, 1, Villa Ejemplo, 00000 Provincia Ejemplo y CIF número X00000000 e inscrita en el Registro Mercantil de Provincia Ejemplo, Tomo 0000  Folio 000  Hoja X-000000  

 

© 2018 TALSARO, S.L..Todos los derechos reservados.

Política de privacidad.

";
        }
    }
}
