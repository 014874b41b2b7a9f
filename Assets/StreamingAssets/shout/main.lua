-- shout: each line's text, big in the middle of the screen from its start; faded out at its end.
local font = nil
local texts = {}

Font("a-otf-futo-go-b101-pro-bold", lyric_data.AllText, function(f) font = f end)

function line_start(line)
  texts[line.Index] = TextMesh(line, font, 120, TextMeshOrigin.Center)
end

function line_end(line)
  local text = texts[line.Index]
  if text == nil then return end
  texts[line.Index] = nil
  text:tween_alpha(0, 0.3):setOnComplete(function() text:destroy() end)
end
